/*
 * Starts the hub's TCP server on the port given as the first argument, or 2012 by default, then
 * blocks the main thread forever so that the server keeps running.
 */
using SuperSocket.SocketBase;
using System;
using System.Threading;

namespace SensorHub.Servers
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 2012;
            AppServer<RaldezaSession> server = new AppServer<RaldezaSession>();
            server.Setup(port);
            server.Start();
            Console.WriteLine("SensorHub listening on port " + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
