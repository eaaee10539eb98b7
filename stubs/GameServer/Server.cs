// Stand-in for the game's server: an HttpListener on 127.0.0.1 that answers each call the client
// makes (POST /api/NAME with the parameters as JSON) from its state in memory, seeded from
// seed.json beside it, and serves the files the client downloads from files/ beside it (folders
// named *.sheenaAssetBundle are served zipped, as the engine stand-in's bundle format; the bundle
// list gets their CRCs). The calls are answered by the [Call] methods of this partial class.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using LitJson;

namespace GameServer
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CallAttribute : Attribute { }

    /// <summary>A call the server refuses: the client sees it as a failed call with this text.</summary>
    public sealed class Refused : Exception { public Refused(string message) : base(message) { } }

    /// <summary>A game rule the call breaks: the call answers with this text ("error_..."), which the client shows.</summary>
    public sealed class Broken : Exception { public Broken(string message) : base(message) { } }

    public sealed partial class Server : IDisposable
    {
        HttpListener listener = new HttpListener();
        readonly string folder;
        readonly Dictionary<string, MethodInfo> calls = new Dictionary<string, MethodInfo>();
        readonly Dictionary<string, byte[]> bundles = new Dictionary<string, byte[]>();
        readonly object gate = new object();
        Thread loop;

        /// <summary>The state: the player's account and what the world holds.</summary>
        public JsonData State { get; private set; }
        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }
        /// <summary>The calls answered so far, by name, in order.</summary>
        public readonly List<string> Log = new List<string>();
        /// <summary>While false the server refuses connections, as if it were down: its listener is stopped.</summary>
        public bool Up
        {
            get { return listener.IsListening; }
            set
            {
                if (value == Up) return;
                if (!value) { listener.Stop(); return; }
                listener.Start();
                loop = new Thread(Serve) { IsBackground = true, Name = "game server" };
                loop.Start();
            }
        }

        /// <param name="port">The port the client's settings name; 0 or a taken port picks a free one.</param>
        public Server(int port)
        {
            folder = Path.Combine(AppContext.BaseDirectory, "GameServer");
            State = JsonMapper.ToObject(File.ReadAllText(Path.Combine(folder, "seed.json")));
            foreach (MethodInfo m in typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                if (m.IsDefined(typeof(CallAttribute))) calls[m.Name] = m;
            BuildBundles();
            Port = port > 0 && Free(port) ? port : FreePort();
            while (true)
            {
                listener.Prefixes.Add(Url);
                try { listener.Start(); break; }
                catch (HttpListenerException)
                {
                    // Taken meanwhile by another program: another free port.
                    listener = new HttpListener();
                    Port = FreePort();
                }
            }
            loop = new Thread(Serve) { IsBackground = true, Name = "game server" };
            loop.Start();
        }

        static bool Free(int port)
        {
            try { TcpListener t = new TcpListener(IPAddress.Loopback, port); t.Start(); t.Stop(); return true; }
            catch (SocketException) { return false; }
        }
        static int FreePort()
        {
            TcpListener t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int port = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return port;
        }

        /// <summary>The state, or the part at a dotted path ("users.U1.gold"), as JSON.</summary>
        public string Dump(string path)
        {
            lock (gate)
            {
                JsonData node = State;
                if (!string.IsNullOrEmpty(path))
                    foreach (string key in path.Split('.'))
                    {
                        if (node == null) break;
                        node = node.IsArray ? (int.TryParse(key, out int i) && i < node.Count ? node[i] : null)
                            : node.IsObject && node.ContainsKey(key) ? node[key] : null;
                    }
                return node == null ? "null" : Json(node);
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                if (path.StartsWith("/api/")) Reply(ctx, 200, "application/json", Encoding.UTF8.GetBytes(Dispatch(path.Substring(5), Body(ctx))));
                else if (path.StartsWith("/files/")) ServeFile(ctx, Uri.UnescapeDataString(path.Substring(7)));
                else Reply(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
            }
            catch (Exception e)
            {
                try { Reply(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
            }
        }

        static string Body(HttpListenerContext ctx)
        {
            using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) return r.ReadToEnd();
        }

        static void Reply(HttpListenerContext ctx, int status, string type, byte[] data)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        /// <summary>Runs a call: success as act 1 with the result in msg; a refusal as act 0 with the reason.</summary>
        string Dispatch(string name, string body)
        {
            JsonData req = string.IsNullOrWhiteSpace(body) ? new JsonData() : JsonMapper.ToObject(body);
            lock (gate)
            {
                Log.Add(name);
                if (!calls.TryGetValue(name, out MethodInfo m)) return Envelope("unknown call " + name, 0);
                try { return Envelope((string)m.Invoke(this, new object[] { req }), 1); }
                catch (TargetInvocationException e) when (e.InnerException is Refused r) { return Envelope(r.Message, 0); }
                catch (TargetInvocationException e) when (e.InnerException is Broken b) { return Envelope(b.Message, 1); }
                catch (TargetInvocationException e) when (e.InnerException is KeyNotFoundException || e.InnerException is InvalidCastException
                    || e.InnerException is FormatException || e.InnerException is InvalidOperationException)
                { return Envelope("bad request: " + e.InnerException.Message, 0); }
            }
        }

        static string Envelope(string msg, int act)
        {
            JsonWriter w = new JsonWriter();
            w.WriteObjectStart();
            w.WritePropertyName("msg"); w.Write(msg);
            w.WritePropertyName("act"); w.Write(act);
            w.WriteObjectEnd();
            return w.ToString();
        }

        // ---- files -----------------------------------------------------------------------------

        void ServeFile(HttpListenerContext ctx, string rel)
        {
            string root = Path.GetFullPath(Path.Combine(folder, "files")) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, rel));
            string name = Path.GetFileName(rel);
            if (!full.StartsWith(root)) { Reply(ctx, 403, "text/plain", Encoding.UTF8.GetBytes("Forbidden")); return; }
            if (name == "BundleList.json" && File.Exists(full)) { Reply(ctx, 200, "application/json", Encoding.UTF8.GetBytes(BundleList(full))); return; }
            if (bundles.TryGetValue(full, out byte[] zip)) { Reply(ctx, 200, "application/octet-stream", zip); return; }
            if (File.Exists(full)) { Reply(ctx, 200, "application/octet-stream", File.ReadAllBytes(full)); return; }
            Reply(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
        }

        /// <summary>Zips each *.sheenaAssetBundle folder, its entries in name order with a fixed date, so the same content gives the same CRC.</summary>
        void BuildBundles()
        {
            string root = Path.Combine(folder, "files");
            if (!Directory.Exists(root)) return;
            foreach (string dir in Directory.GetDirectories(root, "*.sheenaAssetBundle", SearchOption.AllDirectories))
            {
                MemoryStream m = new MemoryStream();
                using (ZipArchive zip = new ZipArchive(m, ZipArchiveMode.Create, true))
                    foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        ZipArchiveEntry e = zip.CreateEntry(Path.GetRelativePath(dir, file).Replace('\\', '/'), CompressionLevel.Optimal);
                        e.LastWriteTime = new DateTimeOffset(1980, 1, 1, 0, 0, 0, TimeSpan.Zero);
                        using (Stream s = e.Open()) { byte[] b = File.ReadAllBytes(file); s.Write(b, 0, b.Length); }
                    }
                bundles[Path.GetFullPath(dir)] = m.ToArray();
            }
        }

        /// <summary>The bundle list as written beside the bundles, each entry given the CRC of its bundle.</summary>
        string BundleList(string file)
        {
            JsonData list = JsonMapper.ToObject(File.ReadAllText(file));
            foreach (JsonData b in list["bundles"])
            {
                string full = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), (string)b["URL"]));
                ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
                if (bundles.TryGetValue(full, out byte[] zip)) crc.Update(zip);
                b["newCRC"] = crc.Value;
            }
            return list.ToJson();
        }

        // ---- state helpers for the calls ---------------------------------------------------------

        static string Str(JsonData req, string key) { return req.ContainsKey(key) && req[key] != null ? req[key].ToString() : ""; }
        static int Int(JsonData req, string key)
        {
            if (!req.ContainsKey(key) || req[key] == null) throw new Refused("missing " + key);
            JsonData v = req[key];
            return v.IsInt ? (int)v : v.IsLong ? (int)(long)v : v.IsDouble ? (int)(double)v : int.Parse(v.ToString());
        }
        /// <summary>The JSON text of d as it is now (JsonData.ToJson() keeps the text of its first call, blind to later changes inside).</summary>
        static string Json(JsonData d) { JsonWriter w = new JsonWriter(); d.ToJson(w); return w.ToString(); }
        static JsonData Obj() { JsonData o = new JsonData(); o.SetJsonType(JsonType.Object); return o; }
        static JsonData Arr() { JsonData a = new JsonData(); a.SetJsonType(JsonType.Array); return a; }

        /// <summary>The account of that UID; "none" or empty means the player's own (the first one).</summary>
        JsonData User(string uid)
        {
            JsonData users = State["users"];
            if (string.IsNullOrEmpty(uid) || uid == "none") return users[0];
            foreach (JsonData u in users) if ((string)u["UID"] == uid) return u;
            throw new Refused("error_NoUser");
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException) { }
        }
    }
}
