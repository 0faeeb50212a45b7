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
            // Both ports come from one call, so the main port and the second one never coincide.
            int[] ports = FreePorts(2);
            return GameServerHost.Start(ports[0], worldFile, ports[1]);
        }

        // A copy of the stand-in's world file as the test changes it; returns its path.
        public static string WorldFile(Func<string, string> change)
        {
            string file = Path.Combine(TestApp.NewDataPath(), "world.json");
            File.WriteAllText(file, change(File.ReadAllText(GameServerHost.DefaultWorldFile)));
            return file;
        }

        // Ports free at once (each held while the next is found, so no two are the same).
        public static int[] FreePorts(int count)
        {
            var listeners = new TcpListener[count];
            var ports = new int[count];
            for (int i = 0; i < count; i++)
            {
                // Port 0 lets the system choose a free port; it is read from LocalEndpoint only
                // after Start, when the socket is bound. A count of 0 returns an empty array.
                listeners[i] = new TcpListener(IPAddress.Loopback, 0);
                listeners[i].Start();
                ports[i] = ((IPEndPoint)listeners[i].LocalEndpoint).Port;
            }
            foreach (TcpListener listener in listeners)
            {
                listener.Stop();
            }
            return ports;
        }
    }
}
