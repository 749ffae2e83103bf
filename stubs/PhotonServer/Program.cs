// Stand-in for the network service: the relay as a program. Arguments: [host] [port] (default 127.0.0.1 5055;
// port 0 takes a free one). Prints the address and runs until killed.
using System;
using System.Threading;

namespace PhotonServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 5055;
            var server = new RelayServer(host, port);
            server.Start();
            Console.WriteLine("Relay listening on " + host + ":" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
