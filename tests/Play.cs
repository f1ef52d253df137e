using System;
using System.IO;
using System.Linq;
using ixroto.levelCreator;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Opens the example's scene and drives it with typed input, as the program does.
/// </summary>
static class Play {
    public static StringWriter Log;

    public static LevelCreator Start(bool optimized = false, bool player = false) {
        Console.SetOut(Log = new StringWriter());
        var levelCreator = Program.Setup(optimized, player);
        PlayerLoop.Frame();
        return levelCreator;
    }

    public static void Run(params string[] lines) {
        foreach (var line in lines) PlayerLoop.Run(line);
    }

    public static PrefabData Seed => Object.FindObjectsOfType<PrefabData>().Single(p => p.gameObject.name == "seed");
}
