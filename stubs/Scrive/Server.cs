// Stand-in for the Scrive eID service (MitID sign-in), which can't be had here. An HttpListener on 127.0.0.1 answers
// the three API calls the web site makes:
//   POST /api/v1/transaction/new                 starts a dkMitID "auth" transaction; answers {id, accessUrl}
//   GET  /api/v1/transaction/{id}                the transaction: status new/started/failed/complete, errorData, completionData
//   POST /api/v1/transaction/{id}/dk/cpr-match   {cpr}: answers {isMatch}, whether the signed-in identity has that CPR
// and serves the sign-in page at accessUrl (/auth/{id}): in place of MitID the tester types the identity to sign in as
// (MitID UUID, name, CPR, date of birth, whether it holds a MitID Erhverv identity) or cancels, and the browser is sent
// back to the transaction's redirectUrl. Transactions are kept in memory.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace ScriveStandIn
{
    public sealed class ScriveError(int status, string message) : Exception(message)
    {
        public int Status { get; } = status;
    }

    public sealed class Transaction
    {
        public Guid Id = Guid.NewGuid();
        public string Status = "new";
        public string RedirectUrl;
        /// <summary>providerParameters.auth.dkMitID as the client sent them.</summary>
        public JsonObject Parameters;
        public string ErrorData;
        /// <summary>The signed-in identity's CPR; handed out in the completion data only when requestCPR was asked.</summary>
        public string Cpr;
        public JsonObject CompletionData;

        public bool Flag(string name) => Parameters[name] is JsonValue value && value.TryGetValue(out bool flag) && flag;
    }

    public sealed class Server : IDisposable
    {
        private readonly HttpListener listener = new();
        private readonly ConcurrentDictionary<Guid, Transaction> transactions = new();
        private readonly string token;

        public int Port { get; }
        public string Root => $"http://127.0.0.1:{Port}";

        private Server(int port, string token)
        {
            Port = port;
            this.token = token;
            listener.Prefixes.Add(Root + "/");
            listener.Start();
            _ = Task.Run(Loop);
        }

        /// <summary>Starts the service on the given port of 127.0.0.1 (0: a free port); with a token, API calls must carry it.</summary>
        public static Server Start(int port = 0, string token = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new Server(port, token);
        }

        public void Dispose() => listener.Close();

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { await Serve(context); }
                catch (Exception) { context.Response.Abort(); }
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            string body = await new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEndAsync();
            string[] path = context.Request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var response = context.Response;
            string content;
            try
            {
                if (path is ["auth", var id])
                {
                    response.ContentType = "text/html; charset=utf-8";
                    content = Page(context.Request.HttpMethod, Find(id), body, response);
                }
                else
                {
                    content = Api(context.Request, path, body).ToJsonString();
                    response.ContentType = "application/json";
                }
            }
            catch (Exception e) when (e is ScriveError or InvalidOperationException or FormatException or System.Text.Json.JsonException)
            {
                response.StatusCode = e is ScriveError error ? error.Status : 400;
                response.ContentType = "application/json";
                content = new JsonObject { ["message"] = e.Message }.ToJsonString();
            }
            byte[] bytes = Encoding.UTF8.GetBytes(content ?? "");
            response.ContentLength64 = bytes.Length;
            await response.OutputStream.WriteAsync(bytes);
            response.Close();
        }

        private Transaction Find(string id)
        {
            return Guid.TryParse(id, out Guid guid) && transactions.TryGetValue(guid, out var transaction)
                ? transaction : throw new ScriveError(404, "Transaction not found: " + id);
        }

        private string AccessUrl(Transaction transaction) => $"{Root}/auth/{transaction.Id}";

        private JsonObject Api(HttpListenerRequest request, string[] path, string body)
        {
            // With no token configured, every API call is accepted whatever its Authorization
            // header. Scrive's own service always requires an access token.
            if (token != null && request.Headers["Authorization"] != "Bearer " + token)
            {
                throw new ScriveError(401, "Missing or wrong access token.");
            }
            switch ((request.HttpMethod, path))
            {
                case ("POST", ["api", "v1", "transaction", "new"]):
                    return New(JsonNode.Parse(body).AsObject());
                case ("GET", ["api", "v1", "transaction", var id]):
                    return Describe(Find(id));
                case ("POST", ["api", "v1", "transaction", var id, "dk", "cpr-match"]):
                    var transaction = Find(id);
                    lock (transaction)
                    {
                        if (transaction.Status != "complete") throw new ScriveError(400, "The transaction is not complete.");
                        string cpr = (string)JsonNode.Parse(body)["cpr"];
                        return new JsonObject { ["isMatch"] = cpr != null && cpr == transaction.Cpr };
                    }
                default:
                    throw new ScriveError(404, $"No such call: {request.HttpMethod} {request.Url.AbsolutePath}");
            }
        }

        private JsonObject New(JsonObject json)
        {
            if ((string)json["method"] != "auth") throw new ScriveError(400, "Unsupported method: " + json["method"]);
            if ((string)json["provider"] != "dkMitID") throw new ScriveError(400, "Unsupported provider: " + json["provider"]);
            string redirectUrl = (string)json["redirectUrl"];
            if (!Uri.TryCreate(redirectUrl, UriKind.Absolute, out _)) throw new ScriveError(400, "redirectUrl must be an absolute URL.");
            var parameters = json["providerParameters"]?["auth"]?["dkMitID"] as JsonObject ?? new JsonObject();
            var transaction = new Transaction { RedirectUrl = redirectUrl, Parameters = (JsonObject)parameters.DeepClone() };
            transactions[transaction.Id] = transaction;
            return new JsonObject { ["id"] = transaction.Id, ["accessUrl"] = AccessUrl(transaction) };
        }

        private JsonObject Describe(Transaction transaction)
        {
            lock (transaction)
            {
                var dkMitID = new JsonObject { ["authUrl"] = AccessUrl(transaction) };
                if (transaction.ErrorData != null) dkMitID["errorData"] = transaction.ErrorData;
                if (transaction.CompletionData != null) dkMitID["completionData"] = transaction.CompletionData.DeepClone();
                return new JsonObject
                {
                    ["id"] = transaction.Id,
                    ["method"] = "auth",
                    ["provider"] = "dkMitID",
                    ["status"] = transaction.Status,
                    ["redirectUrl"] = transaction.RedirectUrl,
                    ["providerParameters"] = new JsonObject { ["auth"] = new JsonObject { ["dkMitID"] = transaction.Parameters.DeepClone() } },
                    ["providerInfo"] = new JsonObject { ["dkMitID"] = dkMitID },
                };
            }
        }

        /// <summary>The sign-in page: GET shows the form, POST signs the typed identity in (or cancels) and redirects back.</summary>
        private string Page(string method, Transaction transaction, string body, HttpListenerResponse response)
        {
            lock (transaction)
            {
                if (transaction.Status is not ("new" or "started")) throw new ScriveError(400, "The transaction has ended.");
                transaction.Status = "started";
                if (method != "POST") return Form(transaction, null);

                var form = HttpUtility.ParseQueryString(body);
                if (form["choice"] == "cancel")
                {
                    transaction.Status = "failed";
                    transaction.ErrorData = "userCancel";
                }
                else if (!Guid.TryParse(form["userId"], out Guid userId))
                {
                    response.StatusCode = 400;
                    return Form(transaction, "MitID UUID skal være et UUID.");
                }
                else if (transaction.Flag("employeeLogin") && form["business"] != "on")
                {
                    transaction.Status = "failed";
                    transaction.ErrorData = "noBusinessIdentity";
                }
                else
                {
                    transaction.Status = "complete";
                    transaction.Cpr = string.IsNullOrWhiteSpace(form["cpr"]) ? null : form["cpr"].Trim();
                    transaction.CompletionData = new JsonObject
                    {
                        ["userId"] = userId,
                        ["identityName"] = form["identityName"],
                        ["dateOfBirth"] = form["dateOfBirth"],
                        ["ial"] = (string)transaction.Parameters["level"],
                        ["cpr"] = transaction.Flag("requestCPR") ? transaction.Cpr : null,
                    };
                }
                response.StatusCode = 302;
                response.RedirectLocation = transaction.RedirectUrl;
                return "";
            }
        }

        private static string Form(Transaction transaction, string error)
        {
            string E(string text) => HttpUtility.HtmlEncode(text);
            bool business = transaction.Flag("employeeLogin");
            return $"""
                <!DOCTYPE html>
                <html lang="da"><head><meta charset="utf-8"><title>MitID (stand-in)</title></head><body>
                <h1>Log ind med MitID{(business ? " Erhverv" : "")}</h1>
                <p>Scrive eID stand-in: vælg den identitet, der logger ind hos {E((string)transaction.Parameters["referenceText"])}.</p>
                {(error == null ? "" : $"<p class=\"error\">{E(error)}</p>")}
                <form method="post">
                <label>MitID UUID <input name="userId" value="{Guid.NewGuid()}"></label><br>
                <label>Navn <input name="identityName"></label><br>
                <label>CPR <input name="cpr"></label><br>
                <label>Fødselsdato <input name="dateOfBirth" placeholder="ÅÅÅÅ-MM-DD"></label><br>
                {(business ? "<label><input type=\"checkbox\" name=\"business\" checked> Har en MitID Erhverv-identitet</label><br>" : "")}
                <button name="choice" value="login">Log ind</button>
                <button name="choice" value="cancel">Afbryd</button>
                </form>
                </body></html>
                """;
        }
    }
}
