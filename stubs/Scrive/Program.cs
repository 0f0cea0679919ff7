// Stand-in for the Scrive eID service (MitID sign-in): starts the service of Server.cs on 127.0.0.1 and keeps it
// running until Ctrl+C.
//   dotnet run --project stubs/Scrive -- [--port 5091] [--token <access token>]
// With a token, the API calls must carry it as "Authorization: Bearer <token>" (else 401). Point the web site at the
// printed address with the environment variable SCRIVE_BASE_URL.
namespace ScriveStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 0;
            string token = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--token": token = args[i + 1]; break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            using var server = Server.Start(port, token);
            Console.WriteLine("Scrive stand-in listening on " + server.Root);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
