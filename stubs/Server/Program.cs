// Starts the stand-in server (StubServer.cs) for the sign-in service and the MiviRia portal:
// MiviRiaServer.exe PORT, on 127.0.0.1.
using System;
using System.Threading;

namespace MiviRia.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new StubServer(args.Length > 0 ? int.Parse(args[0]) : 5080);
            server.Start();
            Console.WriteLine("MiviRia portal: " + server.BaseUrl + "  sign-in service: " + server.BaseUrl + "/sso");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
