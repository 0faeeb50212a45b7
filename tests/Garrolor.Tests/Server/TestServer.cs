// Starts the plain game-server stand-in (not the real server) in-process on free loopback ports for a test.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Garrolor.GameServer;

namespace Garrolor.Tests.Server
{
    public static class TestServer
    {
        public static GameServerHost Start(string worldFile = null)
        {
            return GameServerHost.Start(FreePort(), worldFile, FreePort());
        }

        // A copy of the stand-in's world file as the test changes it; returns its path.
        public static string WorldFile(Func<string, string> change)
        {
            string file = Path.Combine(TestApp.NewDataPath(), "world.json");
            File.WriteAllText(file, change(File.ReadAllText(GameServerHost.DefaultWorldFile)));
            return file;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
