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
        PlayerPrefs.DeleteAll();
        Debug.Lines.Clear();
    }

    public void Dispose()
    {
        Engine.Reset();
    }
}
