// Stand-in for the SMS gateways that 005 SMSFunctions sends through: one Kestrel host on 127.0.0.1 with a plain
// HTTP and an HTTPS port (certificate gateway.crt / gateway.key beside it; clients that force https must trust
// gateway.crt, e.g. with SSL_CERT_FILE). It answers on the paths and in the forms that 005 sends and reads:
//   in-house SMS server: POST /api/SMS/SendSMS, POST /api/SMS/GetSMSErrorCode (form fields, id and status as text)
//   PHP (DK) gateway:    GET /source/send_sms.php, GET /webservice/getstatus.php (query string, id and status as text)
//   Sinch:               POST /xms/v1/{plan}/batches, GET /xms/v1/{plan}/batches/{id}/delivery_report (JSON, Bearer token)
//   GatewayAPI:          POST /rest/mtsms, GET /rest/mtsms/{id} (JSON, Basic token)
// Every SMS it takes is kept; GET /messages lists them as JSON. The status of an SMS is computed from what was
// received: the stand-in is the handset of every number of 8 to 15 digits (after a leading + or 00), so such an
// SMS is delivered, and an SMS to any other number is not. Unknown ids get the gateways' not-found answers.
using System.Net;
using System.Text.Json.Nodes;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace SmsGatewayStandIn
{
    /// <summary>One SMS as the gateway received it.</summary>
    public sealed class Sms
    {
        public long Id { get; set; }
        public string Gateway { get; set; }
        public string User { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Text { get; set; }
        public string Encoding { get; set; }
        public DateTime Received { get; set; }
        public bool Delivered => IsPhoneNumber(To);

        public static bool IsPhoneNumber(string number)
        {
            string digits = number ?? "";
            digits = digits.StartsWith('+') ? digits[1..] : digits.StartsWith("00") ? digits[2..] : digits;
            return digits.Length is >= 8 and <= 15 && digits.All(char.IsAsciiDigit);
        }
    }

    public sealed class Gateway : IAsyncDisposable
    {
        // Status numbers of UMS.Common.SMS.SMSStatus, as the in-house server and the DK gateway answer them.
        private const int ReachedRecipientPhone = 2, MessageNotDelivered = 3;
        private readonly WebApplication app;
        private readonly List<Sms> messages = new();
        private long lastId = 1000;

        public string HttpUrl { get; private set; }
        public string HttpsUrl { get; private set; }

        public IReadOnlyList<Sms> Messages
        {
            get { lock (messages) return messages.ToList(); }
        }

        private Gateway(int httpPort, int httpsPort)
        {
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseKestrelCore().ConfigureKestrel(k =>
            {
                string folder = Path.Combine(AppContext.BaseDirectory, "sms-gateway");
                var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(folder, "gateway.crt"), Path.Combine(folder, "gateway.key"));
                k.Listen(IPAddress.Loopback, httpPort);
                k.Listen(IPAddress.Loopback, httpsPort, o => o.UseHttps(certificate));
            });
            builder.Services.AddRoutingCore();
            app = builder.Build();
            app.UseRouting();

            app.MapPost("/api/SMS/SendSMS", async (HttpRequest r) =>
            {
                var f = await r.ReadFormAsync();
                if (string.IsNullOrEmpty(f["Username"]) || string.IsNullOrEmpty(f["Password"])) return Results.Text("Wrong username or password", statusCode: 401);
                if (string.IsNullOrEmpty(f["MobilePhone"]) || string.IsNullOrEmpty(f["Message"])) return Results.Text("MobilePhone and Message are required", statusCode: 400);
                return Results.Text(Take("UMSSMSServer", f["Username"], null, f["Message"], null, f["MobilePhone"]).ToString());
            });
            app.MapPost("/api/SMS/GetSMSErrorCode", async (HttpRequest r) =>
            {
                var f = await r.ReadFormAsync();
                if (string.IsNullOrEmpty(f["Username"]) || string.IsNullOrEmpty(f["Password"])) return Results.Text("Wrong username or password", statusCode: 401);
                var sent = Find("UMSSMSServer", f["ID"]);
                return sent.Count == 0 ? Results.Text("SMS " + f["ID"] + " not found", statusCode: 404)
                    : Results.Text((sent.All(s => s.Delivered) ? ReachedRecipientPhone : MessageNotDelivered).ToString());
            });

            app.MapGet("/source/send_sms.php", (HttpRequest r) =>
            {
                var q = r.Query;
                if (string.IsNullOrEmpty(q["username"]) || string.IsNullOrEmpty(q["pwd"])) return Results.Text("Error: wrong username or password");
                if (string.IsNullOrEmpty(q["to"]) || string.IsNullOrEmpty(q["message"])) return Results.Text("Error: to and message are required");
                return Results.Text(Take("DK", q["username"], q["from"], q["message"], null, q["to"]).ToString());
            });
            app.MapGet("/webservice/getstatus.php", (HttpRequest r) =>
            {
                if (string.IsNullOrEmpty(r.Query["username"]) || string.IsNullOrEmpty(r.Query["pwd"])) return Results.Text("Error: wrong username or password");
                var sent = Find("DK", r.Query["id"]);
                return Results.Text(sent.Count == 0 ? "Nothing found in SMS gateway database" : (sent.All(s => s.Delivered) ? ReachedRecipientPhone : MessageNotDelivered).ToString());
            });

            app.MapPost("/xms/v1/{plan}/batches", async (HttpRequest r, string plan) =>
            {
                if (!r.Headers.Authorization.ToString().StartsWith("Bearer ") || r.Headers.Authorization.ToString().Length <= 7) return Results.Json(new { code = "unauthorized", text = "Missing token" }, statusCode: 401);
                var batch = JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JsonObject;
                var to = (batch?["to"] as JsonArray)?.Select(x => (string)x).ToArray() ?? [];
                if (to.Length == 0 || string.IsNullOrEmpty((string)batch["body"])) return Results.Json(new { code = "syntax_invalid_json", text = "to and body are required" }, statusCode: 400);
                long id = Take("Sinch", plan, (string)batch["from"], (string)batch["body"], null, to);
                batch["id"] = id.ToString();
                batch["created_at"] = DateTime.UtcNow.ToString("o");
                return Results.Json(batch, statusCode: 201);
            });
            app.MapGet("/xms/v1/{plan}/batches/{id}/delivery_report", (string plan, string id) =>
            {
                var sent = Find("Sinch", id);
                if (sent.Count == 0) return Results.Json(new { code = "not_found", text = "Batch " + id + " not found" }, statusCode: 404);
                return Results.Json(new
                {
                    batch_id = id, type = "delivery_report_sms", total_message_count = sent.Count,
                    statuses = sent.GroupBy(s => s.Delivered).Select(g => new { code = g.Key ? 0 : 400, status = g.Key ? "Delivered" : "Failed", count = g.Count() })
                });
            });

            app.MapPost("/rest/mtsms", async (HttpRequest r) =>
            {
                if (!r.Headers.Authorization.ToString().StartsWith("Basic ")) return Results.Json(new { code = "0x0001", message = "Unauthorized" }, statusCode: 401);
                var sms = JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JsonObject;
                var to = (sms?["recipients"] as JsonArray)?.Select(x => x?["msisdn"]?.ToString()).ToArray() ?? [];
                if (to.Length == 0 || to.Any(string.IsNullOrEmpty) || string.IsNullOrEmpty((string)sms["message"]))
                    return Results.Json(new { code = "0x0313", message = "Bad input: recipients and message are required" }, statusCode: 422);
                return Results.Json(new { ids = new[] { Take("GatewayAPI", null, (string)sms["sender"], (string)sms["message"], (string)sms["encoding"], to) } });
            });
            app.MapGet("/rest/mtsms/{id}", (string id) =>
            {
                var sent = Find("GatewayAPI", id);
                if (sent.Count == 0) return Results.Json(new { code = "0x0404", message = "SMS " + id + " not found" }, statusCode: 404);
                return Results.Json(new
                {
                    id = sent[0].Id, message = sent[0].Text, sender = sent[0].From,
                    recipients = sent.Select(s => new { msisdn = s.To, dsnstatus = s.Delivered ? "DELIVERED" : "UNDELIVERABLE", dsnerrorcode = s.Delivered ? (int?)null : 1 })
                });
            });

            app.MapGet("/messages", () => Results.Json(Messages));
        }

        /// <summary>Starts the gateway; port 0 takes a free port.</summary>
        public static async Task<Gateway> StartAsync(int httpPort = 0, int httpsPort = 0)
        {
            var gateway = new Gateway(httpPort, httpsPort);
            await gateway.app.StartAsync();
            var addresses = gateway.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
            gateway.HttpUrl = addresses.First(a => a.StartsWith("http:"));
            gateway.HttpsUrl = addresses.First(a => a.StartsWith("https:"));
            return gateway;
        }

        /// <summary>Keeps one SMS per recipient under a new id; returns the id.</summary>
        private long Take(string gateway, string user, string from, string text, string encoding, params string[] to)
        {
            lock (messages)
            {
                long id = ++lastId;
                foreach (var number in to)
                    messages.Add(new Sms { Id = id, Gateway = gateway, User = user, From = from, To = number, Text = text, Encoding = encoding, Received = DateTime.Now });
                return id;
            }
        }

        private List<Sms> Find(string gateway, string id)
        {
            lock (messages) return messages.Where(s => s.Gateway == gateway && s.Id.ToString() == id).ToList();
        }

        /// <summary>Completes when the host stops (Ctrl+C or SIGTERM).</summary>
        public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync() => await app.DisposeAsync();
    }
}
