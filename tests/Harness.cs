using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the start's scenes in-process: one relay and one social server on free loopback ports for the whole
/// run, a fresh data folder and engine state per game, frames stepped by the tests.
/// </summary>
public static class Harness
{
    static PhotonServer.RelayServer relay;
    static SocialServer.SocialHttpServer social;

    /// <summary>Claim codes the social server accepts.</summary>
    public static readonly Dictionary<string, string> Codes = new Dictionary<string, string>
    {
        { "FREECOINS", "coins-500" }, { "FREESKIN", "skin-Pistol-Gold" }, { "FREEGUN", "Sniper Rifle" }
    };

    public static string RelayAddress { get { StartServers(); return "127.0.0.1:" + relay.Port; } }
    public static string SocialUrl { get { StartServers(); return social.BaseUrl; } }

    static void StartServers()
    {
        if (relay != null) return;
        relay = new PhotonServer.RelayServer("127.0.0.1", 0);
        relay.Start();
        social = new SocialServer.SocialHttpServer("127.0.0.1", 0, Codes);
        social.Start();
    }

    /// <summary>Starts the game at scene 0 (the menu) with a new data folder, or the given one.</summary>
    public static string Start(string dataDir = null, string scene = "0")
    {
        PhotonNetwork.Disconnect();
        dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataDir);
        EngineHost.Reset(dataDir);
        PhotonNetwork.serverAddress = RelayAddress;
        Settings.SOCIAL_URL = SocialUrl;
        Commands.Step = EngineHost.Step;
        Commands.Quit = false;
        Scenes.Register();
        EngineHost.LoadScene(scene);
        Frames(3);
        return dataDir;
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineHost.Step(Commands.Frame);
    }

    /// <summary>Runs one typed command, then a frame, as the start does; returns what it printed.</summary>
    public static string Run(string line)
    {
        string r = Commands.Run(line);
        EngineHost.Step(Commands.Frame);
        return r;
    }

    /// <summary>Runs several commands in order.</summary>
    public static void Run(params string[] lines)
    {
        foreach (string l in lines) Run(l);
    }

    /// <summary>Steps frames (simulated 60 a second, with a short real pause for network replies) until the
    /// condition holds; fails after the real time limit.</summary>
    public static void Until(Func<bool> condition, string what, double seconds = 20)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("waited for " + what + "\n" + Commands.Screen());
            EngineHost.Step(Commands.Frame);
            Thread.Sleep(1);
        }
    }

    /// <summary>Every active text on screen, as the screen command prints it.</summary>
    public static string Screen() { return Commands.Screen(); }

    /// <summary>Waits until the screen shows the text.</summary>
    public static void UntilShown(string text, double seconds = 20)
    {
        Until(() => Screen().Contains(text), "'" + text + "' on screen", seconds);
    }
}
