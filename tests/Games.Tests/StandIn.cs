// Test set-up: one engine for the whole run, so tests run one at a time; each starts from a clean
// engine and empty PlayerPrefs stored under a folder of its own.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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

    BackendServer backend;

    // Starts the stand-in backend (stubs/Backend) on a free port and points GAMES_SERVER_URL at it; the
    // writer gets what the server logs. Dispose stops it.
    protected StringWriter StartBackend()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        StringWriter log = new StringWriter();
        backend = new BackendServer("http://127.0.0.1:" + port + "/", log);
        Environment.SetEnvironmentVariable("GAMES_SERVER_URL", "http://127.0.0.1:" + port);
        return log;
    }

    public void Dispose()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("GAMES_SERVER_URL", null);
        backend?.Dispose();
    }
}
