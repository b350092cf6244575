// Test set-up: one engine for the whole run, so tests run one at a time; each starts from a clean
// engine and empty PlayerPrefs stored under a folder of its own.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    static EngineTest()
    {
        Environment.SetEnvironmentVariable("GAMES_DATA_DIR", Path.Combine(Path.GetTempPath(), "games-tests-" + Environment.ProcessId));
    }

    protected EngineTest()
    {
        Engine.Reset();
        SkillzCrossPlatform.Reset();
        PlayerPrefs.DeleteAll();
        Debug.Lines.Clear();
    }

    // Whether the game asked for that scene (whether or not a builder is registered for it).
    protected static bool SceneRequested(string scene)
    {
        return Debug.Lines.Exists(l => l.Contains("'" + scene + "'"));
    }

    public void Dispose()
    {
        Engine.Reset();
    }
}
