// Stand-in for the SMS gateways (Gateway.cs) as a program: listens on 127.0.0.1 until Ctrl+C or SIGTERM.
//   dotnet run --project stubs/SmsGateway -- [--http-port 5091] [--https-port 5443]
// Point SMSServerSettings.SMSGatewayDNS at the printed address (the DK gateway always goes over https),
// SINCH_BASE_URL and GATEWAYAPI_BASE_URL at it for Sinch and GatewayAPI; GET /messages lists the SMS received.
namespace SmsGatewayStandIn
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            int httpPort = 0, httpsPort = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--http-port": httpPort = int.Parse(args[i + 1]); break;
                    case "--https-port": httpsPort = int.Parse(args[i + 1]); break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            await using var gateway = await Gateway.StartAsync(httpPort, httpsPort);
            Console.WriteLine("SMS gateway stand-in listening on " + gateway.HttpUrl + " and " + gateway.HttpsUrl);
            await gateway.WaitForShutdownAsync();
        }
    }
}
