// Runs each test in a fresh load of the game: its own static state (G and the engine stand-in's player
// loop), a fresh data folder and its own game-server stand-in on a free loopback port. Tests run one at a
// time, since the settings are environment variables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Threading;
using Britevex;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    /// <summary>Runs the static method <paramref name="body"/> in a fresh load of the game; settings are "NAME=value".</summary>
    public static void Run(Action body, params string[] settings)
    {
        var dir = Directory.CreateTempSubdirectory("britevex-").FullName;
        var env = new Dictionary<string, string> { ["UNITY_PERSISTENT_DATA_PATH"] = dir, ["ACTLOG_FILE"] = Path.Combine(dir, "actlog.jsonl") };
        foreach (var s in settings) env[s.Substring(0, s.IndexOf('='))] = s.Substring(s.IndexOf('=') + 1);
        var port = FreePort();
        env["GAME_SERVER"] = "http://127.0.0.1:" + port;
        var saved = env.Keys.ToDictionary(k => k, Environment.GetEnvironmentVariable);
        foreach (var pair in env) Environment.SetEnvironmentVariable(pair.Key, pair.Value);
        try
        {
            StartServer(port);
            var location = typeof(Game).Assembly.Location;
            var tests = new GameLoadContext(Path.GetDirectoryName(location)).LoadFromAssemblyPath(location);
            try { tests.ManifestModule.ResolveMethod(body.Method.MetadataToken).Invoke(null, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        finally
        {
            foreach (var pair in saved) Environment.SetEnvironmentVariable(pair.Key, pair.Value);
        }
    }

    /// <summary>Starts the game as the host does and runs frames until GameScene has started the game.</summary>
    public static void Boot()
    {
        Program.RegisterScenes();
        Runner.LoadScene("LogoScene");
        Until(() => G.ActiveSceneObject is GameSceneObject && G.MainContext.IsGameStarted);
    }

    /// <summary>Runs frames of 0.1 s (about 3 ms apart, so that the server's answers keep up) until the condition holds, then checks that no exception stopped the game.</summary>
    public static void Until(Func<bool> condition, int maxFrames = 1000)
    {
        for (var i = 0; i < maxFrames && !condition(); i++)
        {
            Runner.Frame(0.1f);
            Thread.Sleep(3);
        }
        Assert.True(condition(), "condition not reached; forced quit: " + G.ForcedQuitMessage);
        Assert.False(G.IsForcedQuit, G.ForcedQuitMessage);
    }

    public static void Frames(int count)
    {
        Until(() => count-- <= 0);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void StartServer(int port)
    {
        var entry = Assembly.Load("GameServer").EntryPoint;
        new Thread(() => entry.Invoke(null, new object[] { new[] { port.ToString() } })) { IsBackground = true }.Start();
        // Waits for the listener without connecting to it: a connection that waits while HttpListener starts can crash it.
        for (var i = 0; i < 200 && !IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == port); i++)
        {
            Thread.Sleep(20);
        }
    }

    private sealed class GameLoadContext : AssemblyLoadContext
    {
        private readonly string dir;

        public GameLoadContext(string dir) { this.dir = dir; }

        protected override Assembly Load(AssemblyName name)
        {
            var path = Path.Combine(dir, name.Name + ".dll");
            return name.Name.StartsWith("xunit") || name.Name == "GameServer" || !File.Exists(path) ? null : LoadFromAssemblyPath(path);
        }
    }
}
