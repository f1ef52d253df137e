/*
 * Checks small helpers: Cache<T>'s lazy recompute and its three ways of being marked dirty,
 * HashSet2 and HashSet3, and BaryCentricDistance's closest-point search on meshes raised one unit
 * by Filter.
 */
using System;
using UnityEngine;
using Xunit;

public class HelperTests {
    [Fact]
    public void CacheIsLazyAndDirtiedBySetDirtyActionOrNewReference() {
        // One counter is shared by all three caches, so the expected values run on from 1 to 6
        // across them.
        int calls = 0;
        var cache = new Cache<int>();
        cache.Setup(() => ++calls);
        Assert.Equal(0, calls);
        Assert.Equal(1, (int)cache);
        Assert.Equal(1, (int)cache);
        cache.SetDirty();
        Assert.Equal(2, cache.GetCached());

        Action changed = null;
        var byAction = new Cache<int>();
        // Setup takes the action by ref, so invoking changed afterwards is expected to mark this
        // cache dirty.
        byAction.Setup(() => ++calls, ref changed);
        Assert.Equal(3, (int)byAction);
        changed();
        Assert.Equal(4, (int)byAction);

        object reference = "a";
        var byReference = new Cache<int>();
        byReference.Setup(() => ++calls, () => reference);
        Assert.Equal(5, (int)byReference);
        Assert.Equal(5, (int)byReference);
        // new string('a', 1) equals "a" by value but is a different instance, so the recompute to
        // 6 shows the cache compares references.
        reference = new string('a', 1);
        Assert.Equal(6, (int)byReference);
    }

    record Key(int Value);

    [Fact]
    public void HashSet2KeepsContentsThroughSerializationAndHashSet3ReturnsStoredInstance() {
        var set = new HashSet2<int>();
        Assert.True(set.Add(1));
        Assert.False(set.Add(1));
        set.Add(2);
        set.OnBeforeSerialize();
        set.Clear();
        Assert.False(set.Contains(1));
        // Deserializing twice must not duplicate entries: the set still lists 1 and then 2, once
        // each.
        set.OnAfterDeserialize();
        set.OnAfterDeserialize();
        Assert.Equal(new[] { 1, 2 }, new System.Collections.Generic.List<int>(set).ToArray());

        var set3 = new HashSet3<Key>();
        var stored = new Key(1);
        Assert.True(set3.Add(stored));
        // Records compare by value, so a new Key(1) counts as present, and TryGet returns the
        // instance stored first.
        Assert.False(set3.Add(new Key(1)));
        Assert.True(set3.TryGet(new Key(1), out var found));
        Assert.Same(stored, found);
    }

    static MeshFilter Filter(Mesh mesh) {
        var filter = new GameObject("mesh").AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;
        // Raising the object to y = 1 checks that results are in world space and not in mesh
        // space.
        filter.transform.position = new Vector3(0, 1, 0);
        return filter;
    }

    [Fact]
    public void BaryCentricDistanceFindsClosestPointAndOverallFacing() {
        var quad = new Mesh { vertices = new[] { new Vector3(-1, 0, -1), new Vector3(-1, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, -1) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
        // The quad lies in the plane y = 1 in world space. The point above it at y = 3 drops
        // straight down, giving a distance squared of (3 - 1)² = 4.
        var result = new BaryCentricDistance(Filter(quad)).GetClosestTriangleAndPoint(new Vector3(0.5f, 3, -0.25f));
        Assert.Equal(new Vector3(0.5f, 1, -0.25f), result.closestPoint);
        Assert.Equal(4, result.distanceSquared, 4);
        Assert.Equal(Vector3.up, result.normal);
        Assert.Equal(Vector3.up, result.totalNormal.normalized);
        // A point outside the quad at (3, 1, 3) clamps to the nearest corner, (1, 1, 1).
        Assert.Equal(new Vector3(1, 1, 1), new BaryCentricDistance(Filter(quad)).GetClosestTriangleAndPoint(new Vector3(3, 1, 3)).closestPoint);

        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
        // The cube's outward face normals cancel in pairs, so their sum is zero.
        Assert.Equal(Vector3.zero, new BaryCentricDistance(Filter(cube)).GetClosestTriangleAndPoint(new Vector3(0, 3, 0)).totalNormal);
        // For (1, 1, 0), the closest point on the triangle is (0.5, 0.5, 0), midway along the edge
        // from right to up. That gives weights 0, 0.5 and 0.5 for a, b and c.
        Assert.Equal(new Vector3(0, 0.5f, 0.5f), BaryCentricDistance.FindClosestPointOnTriangleAsBarycentricWeights(Vector3.zero, Vector3.right, Vector3.up, new Vector3(1, 1, 0)));
    }
}
