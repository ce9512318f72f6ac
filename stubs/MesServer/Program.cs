// Starts the MES server stand-in (see MesServer.cs) on 127.0.0.1; port from the first argument, 5080 when none.
using System;
using System.Threading;

namespace MesStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            using (var server = new MesServer(port))
            {
                server.Start();
                Console.WriteLine($"MES 服务替身已启动: {server.BaseUrl}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
