// Plain stand-in for the game server (not the real server): starts it on the port given as argument (default 8080).
using System;

namespace Garrolor.GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string worldFile = args.Length > 1 ? args[1] : null;
            using (var host = GameServerHost.Start(port, worldFile))
            {
                Console.WriteLine("Game-server stand-in on 127.0.0.1 (main socket {0}, chat socket {1}).", host.Port, host.ChatPort);
                Console.WriteLine("Point the client at it: PlayerPrefs ServerApi.ServerId = Custom, ServerApi.ServerUrl = {0}", host.MainUrl);
                Console.WriteLine("Ctrl+C stops it.");
                host.WaitForShutdown();
            }
            return 0;
        }
    }
}
