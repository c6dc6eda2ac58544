/*
 * Each test gets a fresh GUID-named temp folder as Application.dataPath and a reset Engine.
 * Dispose resets the Engine again, deletes the folder, and fails the test if the scripts logged
 * any errors.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Gives each test an empty data folder and a fresh engine.</summary>
public abstract class Fixture : IDisposable
{
    protected readonly string dataDir;

    protected Fixture()
    {
        dataDir = Path.Combine(Path.GetTempPath(), "tbot-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataDir);
        Application.dataPath = dataDir;
        Engine.Reset();
    }

    /// <summary>Runs frames for that many seconds of game time.</summary>
    protected static void Wait(float seconds)
    {
        // Rounds seconds over FrameTime, so a wait below half a frame runs no frames.
        for (int i = 0; i < Mathf.RoundToInt(seconds / Engine.FrameTime); i++) Engine.Frame();
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    public void Dispose()
    {
        string[] errors = Engine.errors.ToArray();
        Engine.Reset();
        try { Directory.Delete(dataDir, true); } catch (IOException) { }
        // Thrown after cleanup, so the folder is removed even when the test fails here.
        if (errors.Length > 0) throw new Exception("the scripts raised: " + string.Join("; ", errors));
    }
}
