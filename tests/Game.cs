/*
 * Runs the program for tests: each Game points PERSISTENT_DATA_PATH at its own folder, clears
 * EXTERNAL_STORAGE, captures Console into Output and feeds text commands to a Host line by line.
 * The static helpers read the live scene from Engine.Objects. Console and environment variables
 * are shared by the whole process, so tests never run in parallel.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The program started as the README says, in a folder of its own, reading commands.</summary>
public sealed class Game : IDisposable
{
    public readonly string Folder;
    public readonly StringWriter Output = new StringWriter();
    readonly TextWriter console = Console.Out;
    readonly Host host;

    public Game(bool skipAd = true, string folder = null)
    {
        // Passing the Folder of an earlier Game makes this one read the same persistent data.
        Folder = folder ?? Directory.CreateTempSubdirectory("blockbuilder").FullName;
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Folder, "persistent"));
        Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", null);
        Console.SetOut(Output);
        host = new Host(Output);
        // Building counts on this tap at (10, 10) to be past the ad before its own commands.
        if (skipAd) Run("tap 10 10");
    }

    public void Run(params string[] lines)
    {
        foreach (string line in lines) host.Run(line);
    }

    /// <summary>Skips the ad and captures a target, which opens the build screen.</summary>
    public static Game Building()
    {
        var game = new Game();
        game.Run("quality HIGH", "press Capture");
        return game;
    }

    public static GameObject Active(string name)
    {
        return Engine.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public static T[] Objects<T>(string name)
    {
        return Engine.Objects.Where(o => o.name == name && o.activeInHierarchy).Select(o => o.GetComponent<T>()).ToArray();
    }

    public static string Screen
    {
        // Children are checked with activeSelf, not activeInHierarchy, and joined with commas in
        // child order.
        get { return string.Join(",", UnityEngine.Object.FindObjectOfType<StateManager>().transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)); }
    }

    public static string Sprite(string name)
    {
        Image image = Active(name).GetComponent<Image>();
        return image.enabled ? image.sprite.name : null;
    }

    public static string Caption { get { return Active("Caption")?.GetComponent<Text>().text; } }

    public static WorldScript World { get { return UnityEngine.Object.FindObjectOfType<WorldScript>(); } }

    /// <summary>Triangles of the cube at the cell, -1 when there is none.</summary>
    public static int Triangles(int x, int z, int y = 0)
    {
        BlockMeshScript cube = World.GetCubes().FirstOrDefault(c => Cell(c.transform.localPosition) == (x, y, z));
        return cube == null ? -1 : cube.GetComponent<MeshFilter>().mesh.triangles.Length / 3;
    }

    public static (int, int, int) Cell(Vector3 p)
    {
        // Cells are 0.05 apart, with y shifted by half a cell: (0.1, 0.075, -0.05) gives (2, 1,
        // -1). The tuple is (x, y, z), though Triangles takes x, z, y.
        return ((int)Math.Round(p.x / 0.05f), (int)Math.Round((p.y - 0.025f) / 0.05f), (int)Math.Round(p.z / 0.05f));
    }

    public string[] Saves { get { return Directory.GetFiles(Path.Combine(Folder, "persistent"), "*.cub"); } }

    public void Dispose()
    {
        Console.SetOut(console);
    }
}
