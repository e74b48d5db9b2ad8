// Stand-in for the application server: starts the listener on 127.0.0.1 and runs until stopped.
using System;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: AppServer <port> <user> <password> [idleSeconds]");
                return 2;
            }

            int idleSeconds = args.Length > 3 ? int.Parse(args[3]) : 600;
            var listener = new Listener(int.Parse(args[0]), args[1], args[2], idleSeconds);
            listener.Start();
            Console.WriteLine($"AppServer listening on net.tcp://127.0.0.1:{listener.Port}/KNmZenvetiaWCF (idle {idleSeconds} s)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
