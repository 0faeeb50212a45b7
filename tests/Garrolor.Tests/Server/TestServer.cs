// Starts the plain game-server stand-in (not the real server) in-process on free loopback ports for a test.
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
