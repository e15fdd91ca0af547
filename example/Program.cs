// Starts the stand-in relay (`server PORT`) or one client of the example scene against the relay on PORT.
using System;
using System.Threading;
using StandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length == 2 && args[0] == "server")
        {
            new Relay(int.Parse(args[1])).Start();
            Console.WriteLine("relay listening on port " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
        if (args.Length != 1 || !int.TryParse(args[0], out int port))
        {
            Console.WriteLine("usage: server PORT | PORT");
            return;
        }
        Scene.Build(port);
        Runner.Run();
    }
}
