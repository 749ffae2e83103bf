// Stand-in for the game's social (friends) server: the program. Args: [host] [port] [FILE] [CODE=PRIZE ...];
// port 0 picks a free one; FILE keeps users and friend links across restarts. Prints the base URL, then serves until killed.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SocialServer
{
    static class Program
    {
        public static void Main(string[] args)
        {
            var codes = new Dictionary<string, string>();
            string file = null;
            for (int i = 2; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                if (eq > 0) codes[args[i].Substring(0, eq)] = args[i].Substring(eq + 1);
                else file = args[i];
            }
            var server = new SocialHttpServer(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : 0, codes, file);
            server.Start();
            Console.WriteLine(server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
