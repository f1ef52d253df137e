/*
 * Builds floor, wall and wall-window box prefabs by reshaping one primitive cube's mesh. It then
 * records, for each prefab, which neighbour may stand at which offset and turn, and only after
 * that opens the scene with a camera, the LevelCreator object and a seed floor. Main runs Setup,
 * draws one frame and prints its text screen. It then passes each standard-input line to
 * PlayerLoop.Run until input ends or Run returns false.
 */
using System;
using System.Linq;
using ixroto.levelCreator;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The start: makes the content an engine project would hold (placeholder boxes for art), opens
/// the scene, then runs one frame for each line typed on standard input.
/// </summary>
public static class Program {
    public const int Version = 7;

    /// <summary>
    /// Prefab assets, made before the scene opens, then the scene: a camera, the LevelCreator
    /// object and a seed piece. Returns the LevelCreator.
    /// </summary>
    public static LevelCreator Setup(bool optimized = false, bool player = false) {
        PlayerLoop.Reset(editor: !player);
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        var floors = ScriptableObject.CreateInstance<PrefabDataGroup>();
        var walls = ScriptableObject.CreateInstance<PrefabDataGroup>();
        var floor = Prefab(cube, 101, "floor", "floors", floors, new Vector3(1, 0.1f, 1), Vector3.zero);
        var wall = Prefab(cube, 201, "wall", "walls", walls, new Vector3(1, 1, 0.1f), new Vector3(0, 0.5f, 0));
        var window = Prefab(cube, 202, "wall window", "walls", walls, new Vector3(1, 1, 0.1f), new Vector3(0, 0.5f, 0));
        // The three Prefab calls above have already read the cube's vertices and triangles, so the
        // primitive itself is not kept as a piece.
        Object.DestroyImmediate(cube);
        // Uses the same Version that the LevelCreator is given further down.
        foreach (var pd in new[] { floor, wall, window }) pd.ResetRefreshPrefab(Version);

        // Which neighbour sits where around each group's pieces, as a recorded level would give.
        var side = Quaternion.Euler(0, 90, 0);
        Nearby(floor, floor, new Vector3(1, 0, 0), Quaternion.identity, 3);
        Nearby(floor, floor, new Vector3(-1, 0, 0), Quaternion.identity, 3);
        Nearby(floor, floor, new Vector3(0, 0, 1), Quaternion.identity, 3);
        Nearby(floor, floor, new Vector3(0, 0, -1), Quaternion.identity, 3);
        // A floor is 0.1 high and 1 deep around its pivot. An offset of 0.05 up and 0.5 forward
        // therefore puts a wall's pivot on the floor's top face along its +z edge, and a wall's
        // pivot is its base because its mesh spans y 0 to 1.
        Nearby(floor, wall, new Vector3(0, 0.05f, 0.5f), Quaternion.identity, 2);
        Nearby(floor, window, new Vector3(0, 0.05f, -0.5f), Quaternion.identity, 1);
        // The 90-degree turn about y makes the wall, which is thin along z, run along z instead,
        // so it can stand on the floor's +x edge.
        Nearby(floor, wall, new Vector3(0.5f, 0.05f, 0), side, 1);
        Nearby(wall, wall, new Vector3(1, 0, 0), Quaternion.identity, 2);
        Nearby(wall, window, new Vector3(-1, 0, 0), Quaternion.identity, 1);
        Nearby(wall, wall, new Vector3(0, 1, 0), Quaternion.identity, 1);
        // The reverse of the first floor-to-wall entry: seen from a wall, the floor lies 0.05 down
        // and 0.5 back.
        Nearby(wall, floor, new Vector3(0, -0.05f, -0.5f), Quaternion.identity, 2);

        PlayerLoop.OpenScene("level");
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 2, -3);
        camera.transform.rotation = Quaternion.Euler(35, 0, 0);
        var go = new GameObject("LevelCreator");
        go.AddComponent<AudioSource>();
        var levelCreator = go.AddComponent<LevelCreator>();
        levelCreator.version = Version;
        levelCreator.skin = ScriptableObject.CreateInstance<GUISkin>();
        levelCreator.sounds = new[] { new AudioClip { name = "place" } };
        // One click clip serves for deleting, selecting and deselecting.
        levelCreator.delete = levelCreator.select = levelCreator.deselect = new AudioClip { name = "click" };
        go.AddComponent<EditorControls>();
        PlayerLoop.ReloadStatics(typeof(bs), typeof(SharedState), typeof(PrefabCache));
        if (optimized) levelCreator.SelectMode(false);

        var seed = Object.Instantiate(floor, Vector3.zero, Quaternion.identity);
        seed.gameObject.name = "seed";
        seed.generateOnStart = true;
        return levelCreator;
    }

    public static PrefabData Prefab(GameObject cube, int id, string name, string dir, PrefabDataGroup group, Vector3 size, Vector3 center) {
        var go = new GameObject(name);
        var mesh = new Mesh { name = name };
        // Each cube corner is scaled, then shifted. For example, (0.5, 0.5, 0.5) with the wall's
        // size (1, 1, 0.1) and center (0, 0.5, 0) becomes (0.5, 1, 0.05).
        mesh.vertices = cube.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => Vector3.Scale(v, size) + center).ToArray();
        // Scaling moves no vertex to another index, so the cube's triangle list still fits the new
        // vertices.
        mesh.triangles = cube.GetComponent<MeshFilter>().sharedMesh.triangles;
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>();
        var pd = go.AddComponent<PrefabData>();
        pd.id = id;
        pd.name = name;
        pd.dir = dir;
        pd.mPrefabDataGroup = group;
        PrefabData.CreateCollider(go.transform);
        return pd;
    }

    /// <summary>
    /// Adds to source's neighbour list an entry named like "wall by floor". The entry holds the
    /// neighbour's offset and turn, a count, and pointsMatch fixed at 4.
    /// </summary>
    static void Nearby(PrefabData source, PrefabData neighbour, Vector3 pos, Quaternion rot, int cnt) {
        source.nearby.Add(new PrefabDataInstance {
            name = neighbour.name + " by " + source.name, PrefabData = neighbour, PrefabSource = source,
            pos = pos, rot = rot, cnt = cnt, pointsMatch = 4,
        });
    }

    public static void Main(string[] args) {
        Setup(args.Contains("--optimized"), args.Contains("--player"));
        PlayerLoop.Frame();
        Console.WriteLine(PlayerLoop.screen);
        string line;
        // The loop body is empty because Run does each frame's work, and a false return from Run
        // ends the program.
        while ((line = Console.ReadLine()) != null && PlayerLoop.Run(line)) {
        }
    }
}
