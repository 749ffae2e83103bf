using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: builds the scenes, runs about 60 frames a second and executes typed commands between frames.
///   --data DIR          save folder (default ./data)
///   --server host:port  network relay (default: start one in-process on loopback)
///   --social URL        social server base URL (default: start one in-process on loopback, kept in DIR/social.json)
///   --script FILE       read commands from FILE first, then from standard input
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string data = "data", server = null, social = null, script = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--data": data = args[i + 1]; break;
                case "--server": server = args[i + 1]; break;
                case "--social": social = args[i + 1]; break;
                case "--script": script = args[i + 1]; break;
                default: Console.Error.WriteLine("usage: Example [--data DIR] [--server host:port] [--social URL] [--script FILE]"); return 2;
            }
        }
        PhotonServer.RelayServer relay = null;
        SocialServer.SocialHttpServer socialServer = null;
        if (server == null)
        {
            relay = new PhotonServer.RelayServer("127.0.0.1", 0);
            relay.Start();
            server = "127.0.0.1:" + relay.Port;
        }
        if (social == null)
        {
            socialServer = new SocialServer.SocialHttpServer("127.0.0.1", 0,
                new Dictionary<string, string> { { "FREECOINS", "coins-500" }, { "FREESKIN", "skin-Pistol-Gold" }, { "FREEGUN", "Sniper Rifle" } }, Path.Combine(data, "social.json"));
            socialServer.Start();
            social = socialServer.BaseUrl;
        }
        Console.WriteLine("network relay: " + server + "   social server: " + social);
        Console.WriteLine("a second copy joins with: --server " + server + " --social " + social + " --data <another folder>");

        Directory.CreateDirectory(data);
        EngineHost.Reset(Path.GetFullPath(data));
        PhotonNetwork.serverAddress = server;
        Settings.SOCIAL_URL = social;
        Scenes.Register();
        EngineHost.LoadScene("0");

        BlockingCollection<string> lines = new BlockingCollection<string>();
        if (script != null) foreach (string l in File.ReadAllLines(script)) lines.Add(l);
        new Thread(() =>
        {
            string l;
            while ((l = Console.ReadLine()) != null) lines.Add(l);
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        Console.WriteLine(Commands.Help);
        // Frames keep real time here (wait too), so network and social replies arrive as they would.
        Stopwatch clock = Stopwatch.StartNew();
        double next = 0;
        Commands.Step = dt =>
        {
            EngineHost.Step(dt);
            next += dt * 1000;
            double ahead = next - clock.Elapsed.TotalMilliseconds;
            if (ahead > 0) Thread.Sleep((int)ahead);
            else if (ahead < -250) next = clock.Elapsed.TotalMilliseconds;
        };
        bool echo = script != null || Console.IsInputRedirected;
        while (!Commands.Quit)
        {
            // One command between two frames, so what it started (destroys, loads, Start) has happened by the next.
            string line;
            if (lines.TryTake(out line))
            {
                if (echo) Console.WriteLine("> " + line);
                string r = Commands.Run(line);
                if (r.Length > 0) Console.WriteLine(r);
            }
            if (!Commands.Quit) Commands.Step(Commands.Frame);
        }
        if (relay != null) relay.Stop();
        if (socialServer != null) socialServer.Stop();
        return 0;
    }
}
