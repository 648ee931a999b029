// Stands in for the game's server: starts the stand-in on 127.0.0.1:17080 and serves until stopped.
using System;
using System.Threading;

namespace Obbenor.GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : StandInGameServer.DefaultPort;
            using (StandInGameServer server = new StandInGameServer(port))
            {
                server.Start();
                Console.WriteLine("Game server stand-in listening on http://localhost:" + port);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
