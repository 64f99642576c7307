// Starts the Artifactory stand-in: dotnet run --project stubs/Artifactory -- <artifacts folder> [port]
// and points 001 at it with ARTIFACTORY_URL=<printed base URL>.
using System;
using System.Threading;

namespace Artifactory.Stub
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Artifactory <artifacts folder> [port]");
                return 1;
            }

            var port = args.Length > 1 ? int.Parse(args[1]) : 8081;
            using var server = new ArtifactoryServer(args[0], port);
            server.Start();
            Console.WriteLine($"Artifactory stand-in at {server.BaseUrl}, serving {args[0]}; Ctrl+C stops it.");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            return 0;
        }
    }
}
