// Stand-in for Microsoft Graph (v1.0 and beta base URLs): starts the in-memory Graph service of Server.cs on
// 127.0.0.1 and keeps it running until Ctrl+C.
//   dotnet run --project stubs/Graph -- [--port 5080] [--page-size 100] [--domain school.example] [--seed seed.json]
// The seed file is {"users":[{...}], "groups":[...], "education/schools":[...]}: each object is created by the
// same POST that a client would send, so ids, mail addresses and default calendars are made as for a client.
// Point a GraphServiceClient (or the library's ConnectionSettings.BaseUrl) at the printed base URL.
namespace GraphStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var options = new Options();
            string seed = null;
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--page-size": options.PageSize = int.Parse(args[i + 1]); break;
                    case "--domain": options.Domain = args[i + 1]; break;
                    case "--seed": seed = args[i + 1]; break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            using var server = Server.Start(port, options);
            if (seed != null) server.Seed(File.ReadAllText(seed));
            Console.WriteLine("Graph stand-in listening on " + server.BaseUrl);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
