/*
 * Tests the geometry and matching rules of pieces: search queries, slot rounding and equality,
 * bounds overlap, point tolerance, and the side areas and mirror type that ResetRefreshPrefab
 * works out for a piece's group. Piece resets the player loop, builds a cube prefab of the given
 * size and centre, and refreshes it with version 3, which the slab test then reads back from the
 * group.
 */
using System.Collections.Generic;
using ixroto.levelCreator;
using UnityEngine;
using Xunit;

public class PrefabDataRuleTests {
    static PrefabData Piece(Vector3 size, Vector3 center) {
        PlayerLoop.Reset();
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        var pd = Program.Prefab(cube, 1, "wall window", "walls", ScriptableObject.CreateInstance<PrefabDataGroup>(), size, center);
        pd.ResetRefreshPrefab(3);
        return pd;
    }

    [Fact]
    public void SearchWordsMustAllMatchMinusExcludesAndAnyPlusMatches() {
        var pd = new GameObject("piece").AddComponent<PrefabData>();
        pd.name = "Wall Window";
        // Every plain word must match case-insensitively, even a fragment such as "wa", and a
        // minus word excludes. With plus words, at least one must match: "+door +window" passes on
        // window, while "wall +door" fails although wall matches.
        foreach (var (query, result) in new[] { ("", true), ("wall", true), ("WINDOW wa", true), ("wall door", false), ("-window", false),
            ("wall -door", true), ("+door +window", true), ("+door", false), ("wall +door", false) })
            Assert.True(result == pd.Search(query), query);
    }

    [Fact]
    public void SlotRoundsPositionToCentimetresAndRotationToDegrees() {
        var a = new Slot(null, new Vector3(1.2341f, 0, -0.5f), Quaternion.Euler(0, 90.2f, 0));
        var b = new Slot(null, new Vector3(1.2338f, 0, -0.5f), Quaternion.Euler(0, 89.9f, 0));
        // 1.2341 m becomes 123.41 cm and rounds to 123, and 1.2338 also rounds to 123. Both 90.2°
        // and 89.9° round to 90, so a and b are equal and hash alike.
        Assert.Equal(new Vector3Int(123, 0, -50), a.m_pos);
        Assert.Equal(new Vector3Int(0, 90, 0), a.m_rot);
        Assert.Equal(a, b);
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        Assert.NotEqual(a, new Slot(null, new Vector3(1.25f, 0, -0.5f), Quaternion.identity));
    }

    [Fact]
    public void IntersectionIsOverlapOverSmallerVolume() {
        var big = new Bounds(Vector3.zero, new Vector3(2, 2, 2));
        // The 2×2×2 cube spans -1..1. A unit cube centred at x = 1 spans 0.5..1.5 and overlaps
        // half its volume of 1, giving 0.5. At x = 1.5 it only touches a face, giving 0. At x = 2
        // there is no contact at all, which returns null.
        Assert.Equal(0.5f, PrefabData.Intersection(big, new Bounds(new Vector3(1, 0, 0), Vector3.one)));
        Assert.Equal(0f, PrefabData.Intersection(big, new Bounds(new Vector3(1.5f, 0, 0), Vector3.one)));
        Assert.Null(PrefabData.Intersection(big, new Bounds(new Vector3(2, 0, 0), Vector3.one)));
    }

    [Fact]
    public void CheckPointToleratesOneHorizontalStep() {
        var points = new HashSet<Vector3>(new PrefabData.V3Comparer()) { new Vector3(0.5f, 0.5f, 0.5f) };
        // An offset of one 1/30 step on each horizontal axis still counts as the stored point. Two
        // steps in x fail, and so does any step in y.
        Assert.True(PrefabData.CheckPoint(points, new Vector3(0.5f + 1 / 30f, 0.5f, 0.5f - 1 / 30f)));
        Assert.False(PrefabData.CheckPoint(points, new Vector3(0.5f + 2 / 30f, 0.5f, 0.5f)));
        Assert.False(PrefabData.CheckPoint(points, new Vector3(0.5f, 0.5f + 1 / 30f, 0.5f)));
    }

    [Fact]
    public void ResetRefreshPrefabOnSquareSlab() {
        var slab = Piece(new Vector3(1, 0.05f, 1), Vector3.zero);
        var group = slab.prefabGroup;
        // For a 1 × 0.05 × 1 slab, the top face is 1 × 1 = 1 and a side face is 0.05 × 1 = 0.05.
        Assert.Equal(1, group.area[Vector3Int.RoundToInt(Vector3.up)], 4);
        Assert.Equal(0.05f, group.area[Vector3Int.RoundToInt(Vector3.left)], 4);
        Assert.Equal(Mirror.Cube, group.type);
        Assert.True(group.upMirror);
        Assert.Equal(NormalType.twoWay, slab.normalType);
        Assert.Equal(Vector3.up, slab.avrgNormal);
        Assert.Equal(new[] { slab }, group.variants);
        Assert.Equal(3, group.version);
    }

    [Fact]
    public void ResetRefreshPrefabOnThinWall() {
        var wall = Piece(new Vector3(1, 1, 0.1f), new Vector3(0, 0.5f, 0));
        var group = wall.prefabGroup;
        // For a 1 × 1 × 0.1 wall, the values equal both opposite faces summed: front 2 × 1 = 2 and
        // side 2 × 0.1 = 0.2.
        Assert.Equal(1, group.GetSideArea(Vector3.forward) / 2, 4);
        Assert.Equal(0.2f, group.GetSideArea(Vector3.right), 4);
        Assert.Equal(Mirror.vertical, group.type);
        Assert.True(group.upMirror);
        Assert.Equal(new List<Vector3> { Vector3.forward }, group.mirrorNormal);
        Assert.Equal(NormalType.twoWay, wall.normalType);
        Assert.Equal(Vector3.forward, wall.avrgNormal);
    }
}
