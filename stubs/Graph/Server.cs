// Part of the Microsoft Graph stand-in: the HTTP side. An HttpListener on 127.0.0.1 takes /v1.0/... and /beta/...
// requests, hands them to the in-memory Store (Store.cs) and writes Graph's JSON answers and error bodies
// ({"error":{"code":...,"message":...}}). It also answers $batch, and shapes collections: $filter, $count,
// $select, $expand, $top and paging with @odata.nextLink ($skiptoken).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GraphStandIn
{
    public sealed class Options
    {
        /// <summary>Items in one page of a collection when the client gives no $top.</summary>
        public int PageSize { get; set; } = 100;
        /// <summary>Domain of the tenant: group mail addresses and the organization's verified domain.</summary>
        public string Domain { get; set; } = "school.example";
    }

    public sealed class GraphError : Exception
    {
        public int Status { get; }
        public string Code { get; }
        public JsonArray Details { get; }

        public GraphError(int status, string code, string message, JsonArray details = null) : base(message)
        {
            Status = status;
            Code = code;
            Details = details;
        }
    }

    public sealed class Request
    {
        public string Method;
        public string Version;
        public string[] Path;
        public Dictionary<string, string> Query = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Headers = new(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = Array.Empty<byte>();
        /// <summary>Base URL of the version the request came in on, e.g. http://127.0.0.1:5080/v1.0</summary>
        public string Base;

        public JsonObject Json()
        {
            if (Body.Length == 0) return new JsonObject(Store.Nodes);
            try
            {
                return JsonNode.Parse(Body, Store.Nodes) as JsonObject ?? throw new GraphError(400, "BadRequest", "The body must be a JSON object.");
            }
            catch (JsonException e)
            {
                throw new GraphError(400, "BadRequest", "Invalid JSON in the request body: " + e.Message);
            }
        }
    }

    public sealed class Reply
    {
        public int Status = 200;
        public JsonNode Body;
        public byte[] Bytes;
        public Dictionary<string, string> Headers = new();

        public static Reply Json(int status, JsonNode body) => new() { Status = status, Body = body };
        public static Reply Empty(int status = 204) => new() { Status = status };
    }

    public sealed class Server : IDisposable
    {
        private readonly HttpListener listener = new();
        private readonly Store store;

        public int Port { get; }
        public string Root => $"http://127.0.0.1:{Port}";
        public string BaseUrl => Root + "/v1.0";

        private Server(int port, Options options)
        {
            Port = port;
            store = new Store(options);
            listener.Prefixes.Add(Root + "/");
            listener.Start();
            _ = Task.Run(Loop);
        }

        /// <summary>Starts the service on the given port of 127.0.0.1 (0: a free port).</summary>
        public static Server Start(int port = 0, Options options = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new Server(port, options ?? new Options());
        }

        /// <summary>Creates each object of a seed document by the POST a client would send to its collection.</summary>
        public void Seed(string json)
        {
            foreach (var (collection, items) in JsonNode.Parse(json).AsObject())
            {
                foreach (var item in items.AsArray())
                {
                    var reply = Answer(new Request
                    {
                        Method = "POST", Version = "v1.0", Path = collection.Split('/'), Base = BaseUrl,
                        Body = Encoding.UTF8.GetBytes(item.ToJsonString())
                    });
                    if (reply.Status >= 400) throw new InvalidOperationException(reply.Body?.ToJsonString());
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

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
            var http = context.Request;
            using var body = new MemoryStream();
            await http.InputStream.CopyToAsync(body);
            string raw = http.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            var segments = (q < 0 ? raw : raw[..q]).Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            var request = new Request
            {
                Method = http.HttpMethod.ToUpperInvariant(),
                Version = segments.FirstOrDefault(),
                Path = segments.Skip(1).ToArray(),
                Body = body.ToArray(),
                Base = Root + "/" + segments.FirstOrDefault()
            };
            // Request headers are copied but none is checked, so an Authorization header is
            // ignored here, whereas Graph answers 401 to a request without a valid bearer token.
            foreach (string key in http.Headers.AllKeys) request.Headers[key] = http.Headers[key];
            if (q >= 0) ParseQuery(raw[(q + 1)..], request.Query);

            var reply = request.Path.Length == 1 && request.Path[0] == "$batch" && request.Method == "POST" ? Batch(request) : Answer(request);

            var response = context.Response;
            response.StatusCode = reply.Status;
            foreach (var (key, value) in reply.Headers) response.Headers[key] = value;
            byte[] bytes = reply.Bytes ?? (reply.Body == null ? null : Encoding.UTF8.GetBytes(reply.Body.ToJsonString()));
            response.ContentLength64 = bytes?.Length ?? 0;
            if (bytes != null)
            {
                response.ContentType ??= reply.Bytes != null ? "application/octet-stream" : "application/json";
                await response.OutputStream.WriteAsync(bytes);
            }
            response.Close();
        }

        private static void ParseQuery(string query, Dictionary<string, string> into)
        {
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair[..eq]);
                into[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair[(eq + 1)..]);
            }
        }

        private Reply Answer(Request request)
        {
            try
            {
                if (request.Version is not ("v1.0" or "beta"))
                    throw new GraphError(400, "BadRequest", "Invalid version: " + request.Version);
                lock (store)
                {
                    return store.Answer(request);
                }
            }
            catch (GraphError e)
            {
                return Error(e);
            }
            catch (Exception e) when (e is InvalidOperationException or FormatException or ArgumentException)
            {
                return Error(new GraphError(400, "BadRequest", e.Message));
            }
        }

        private static Reply Error(GraphError e)
        {
            var error = new JsonObject { ["code"] = e.Code, ["message"] = e.Message };
            if (e.Details != null) error["details"] = e.Details;
            return Reply.Json(e.Status, new JsonObject { ["error"] = error });
        }

        /// <summary>POST /$batch: each step is answered as if sent alone; at most 20 steps, as Graph allows.</summary>
        private Reply Batch(Request batch)
        {
            JsonArray steps;
            try { steps = batch.Json()["requests"]?.AsArray() ?? throw new GraphError(400, "BadRequest", "Missing requests."); }
            catch (GraphError e) { return Error(e); }
            if (steps.Count > 20) return Error(new GraphError(400, "BadRequest", "A batch holds at most 20 requests."));
            var responses = new JsonArray();
            // Steps run one after another in array order and any dependsOn is ignored here, unlike
            // Graph, which orders steps by dependsOn and answers 424 for a step whose dependency
            // failed.
            foreach (var step in steps)
            {
                string url = (string)step["url"];
                int q = url.IndexOf('?');
                var request = new Request
                {
                    Method = ((string)step["method"]).ToUpperInvariant(),
                    Version = batch.Version,
                    Path = (q < 0 ? url : url[..q]).Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray(),
                    Base = batch.Base,
                    Body = step["body"] == null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(step["body"].ToJsonString())
                };
                if (request.Path.FirstOrDefault() is "v1.0" or "beta") request.Path = request.Path[1..];
                if (q >= 0) ParseQuery(url[(q + 1)..], request.Query);
                if (step["headers"] is JsonObject headers)
                    foreach (var (key, value) in headers) request.Headers[key] = (string)value;
                var reply = Answer(request);
                // Only a fixed Content-Type and the JSON body are kept, so reply headers such as
                // the Location of a team creation and binary bodies such as a photo are dropped
                // here, whereas Graph returns each step's headers and base64-encodes binary
                // bodies.
                responses.Add(new JsonObject
                {
                    ["id"] = (string)step["id"],
                    ["status"] = reply.Status,
                    ["headers"] = new JsonObject { ["Content-Type"] = "application/json" },
                    ["body"] = reply.Body?.DeepClone()
                });
            }
            return Reply.Json(200, new JsonObject { ["responses"] = responses });
        }
    }
}
