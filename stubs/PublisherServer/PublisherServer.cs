// Stand-in for the publisher's servers (accounts, store, billing, news feed, telemetry): one small
// HTTP server on loopback that answers every path of Pops.routes on one port. Any hawk credentials
// log in; the offers and the news feed come from publisher-data.json, the feed's images from this
// server (blank PNGs); billing owns nothing unless a test's own call grants a product; telemetry
// posts are kept. Run it by itself with `dotnet run --project stubs/PublisherServer -- PORT`.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public sealed class PublisherServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "publisher-data.json")));
    readonly Dictionary<string, string> users = new Dictionary<string, string>();
    readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
    readonly Dictionary<string, List<string>> inventories = new Dictionary<string, List<string>>();
    readonly Dictionary<string, List<string>> products = new Dictionary<string, List<string>>();

    /// <summary>The telemetry posts received, as they came.</summary>
    public readonly List<JsonNode> Telemetry = new List<JsonNode>();

    public readonly string Url;

    /// <summary>Listens on 127.0.0.1 at the port, or at a free one for port 0.</summary>
    public PublisherServer(int port)
    {
        if (port == 0)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(Serve);
    }

    public static void Main(string[] args)
    {
        using (PublisherServer server = new PublisherServer(args.Length > 0 ? int.Parse(args[0]) : 5080))
        {
            Console.WriteLine("Publisher server stand-in listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>What a purchase would do: the user owns the product from now on.</summary>
    public void Grant(string userId, string productId)
    {
        lock (products) ListOf(products, userId).Add(productId);
    }

    public void Dispose()
    {
        listener.Close();
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return;
            }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            byte[] answer;
            string type = "application/json";
            int status = 200;
            lock (users)
            {
                JsonObject json = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], body, ref status);
                if (json == null)
                {
                    type = "image/png";
                    answer = BlankPng(120, 80);
                }
                else
                {
                    answer = Encoding.UTF8.GetBytes(json.ToJsonString());
                }
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    /// <summary>The JSON answer to a request, or null for an image.</summary>
    JsonObject Answer(string method, string path, string authorization, string body, ref int status)
    {
        if (path.StartsWith("/images/")) return null;
        JsonObject credentials = Parse(authorization);
        string userId = SessionUser(credentials);
        if (method == "PUT" && path.StartsWith("/accounts/sessions/")) return LogIn(credentials);
        if (method == "POST" && path == "/accounts/") return Register(Parse(body));
        if (method == "GET" && path == "/accounts/auth") return userId == null ? Failure("Invalid session.") : Session(credentials["session"]["token"].GetValue<string>(), userId);
        if (method == "POST" && path == "/accounts/password-reset") return Success();
        if (method == "GET" && path == "/inventory") return userId == null ? Failure("Invalid session.") : Success("items", Array(ListOf(inventories, userId)));
        if (method == "GET" && path == "/inventory/products") return userId == null ? Failure("Invalid session.") : OwnedProducts(userId);
        if (method == "GET" && path.StartsWith("/bertil/offers/")) return Success("offers", data["offers"].DeepClone());
        if (method == "POST" && path == "/bertil/gratis") return OrderGratis(Parse(body));
        if (method == "GET" && path.StartsWith("/head/feeds/")) return Feed();
        if (method == "POST" && path.StartsWith("/v2/"))
        {
            lock (Telemetry) Telemetry.Add(Parse(body));
            return Success();
        }
        status = 404;
        return Failure("Not found: " + method + " " + path);
    }

    JsonObject LogIn(JsonObject credentials)
    {
        JsonNode hawk = credentials == null ? null : credentials["hawk"];
        if (hawk == null || hawk["email"] == null) return Failure("Missing hawk credentials.");
        string email = hawk["email"].GetValue<string>();
        if (!users.ContainsKey(email)) users[email] = "user" + (users.Count + 1);
        string token = Guid.NewGuid().ToString("N");
        sessions[token] = users[email];
        return Session(token, users[email]);
    }

    JsonObject Register(JsonObject form)
    {
        string email = form == null || form["email"] == null ? null : form["email"].GetValue<string>();
        if (string.IsNullOrEmpty(email)) return Failure("Missing email.");
        if (users.ContainsKey(email)) return Failure("Email already registered.");
        users[email] = "user" + (users.Count + 1);
        return Success("userid", users[email]);
    }

    JsonObject OrderGratis(JsonObject order)
    {
        int offerId = order["offer"].GetValue<int>();
        JsonNode offer = data["offers"].AsArray().FirstOrDefault(o => o["id"].GetValue<int>() == offerId);
        if (offer == null) return Failure("No such offer.");
        List<string> items = ListOf(inventories, order["userid"].GetValue<string>());
        items.AddRange(offer["items"].AsArray().Select(i => i.GetValue<string>()));
        return Success("items", Array(items));
    }

    JsonObject OwnedProducts(string userId)
    {
        List<string> owned;
        lock (products) owned = ListOf(products, userId).ToList();
        JsonArray steam = new JsonArray(owned.Select(p => (JsonNode)new JsonObject { ["product_id"] = p }).ToArray());
        return Success("products", owned.Count == 0 ? new JsonArray() : new JsonArray(new JsonObject { ["steam"] = steam }));
    }

    JsonObject Feed()
    {
        JsonObject feed = (JsonObject)data["feed"].DeepClone();
        foreach (JsonNode entry in feed["entries"].AsArray())
        {
            entry["imageurl"] = Url + "images/" + entry["image"].GetValue<string>();
        }
        return feed;
    }

    string SessionUser(JsonObject credentials)
    {
        JsonNode token = credentials == null || credentials["session"] == null ? null : credentials["session"]["token"];
        string userId;
        return token != null && sessions.TryGetValue(token.GetValue<string>(), out userId) ? userId : null;
    }

    static JsonObject Session(string token, string userId)
    {
        JsonObject session = new JsonObject { ["token"] = token, ["userid"] = userId, ["timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") };
        return Success("session", session);
    }

    static List<string> ListOf(Dictionary<string, List<string>> lists, string userId)
    {
        List<string> list;
        if (!lists.TryGetValue(userId, out list)) lists[userId] = list = new List<string>();
        return list;
    }

    static JsonObject Parse(string json)
    {
        try
        {
            return string.IsNullOrEmpty(json) ? null : JsonNode.Parse(json) as JsonObject;
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    static JsonObject Success(string name = null, JsonNode value = null)
    {
        JsonObject answer = new JsonObject { ["result"] = "Success" };
        if (name != null) answer[name] = value;
        return answer;
    }

    static JsonArray Array(IEnumerable<string> values)
    {
        return new JsonArray(values.Select(v => (JsonNode)v).ToArray());
    }

    static JsonObject Failure(string error)
    {
        return new JsonObject { ["result"] = "Failure", ["error"] = error };
    }

    /// <summary>A transparent image of that size.</summary>
    static byte[] BlankPng(int width, int height)
    {
        MemoryStream pixels = new MemoryStream();
        using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
        {
            zlib.Write(new byte[height * (1 + width * 4)]);
        }
        MemoryStream png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        MemoryStream header = new MemoryStream();
        header.Write(BigEndian((uint)width));
        header.Write(BigEndian((uint)height));
        header.Write(new byte[] { 8, 6, 0, 0, 0 });
        Chunk(png, "IHDR", header.ToArray());
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    static void Chunk(Stream png, string type, byte[] content)
    {
        byte[] typed = Encoding.ASCII.GetBytes(type).Concat(content).ToArray();
        uint crc = 0xFFFFFFFF;
        foreach (byte b in typed)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        png.Write(BigEndian((uint)content.Length));
        png.Write(typed);
        png.Write(BigEndian(~crc));
    }

    static byte[] BigEndian(uint value)
    {
        return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }
}
