// Stand-in for the cloud servers the code names (upload.php, diagnosis/reset API, firmware release.json, SolraRio):
// a local HTTP server on 127.0.0.1 that keeps what is posted and serves files from its folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CloudStandIn
{
    /// <summary>One request as received: form fields, uploaded files (name → file name, bytes) or a plain body.</summary>
    public class CloudRequest
    {
        public string Method, Path, Body;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public Dictionary<string, (string FileName, byte[] Data)> Files = new Dictionary<string, (string, byte[])>();
    }

    public class CloudServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public string Folder { get; }
        public string BaseUrl { get; private set; }
        /// <summary>When set, every POST is refused (HTTP 400) with this text as the answer.</summary>
        public string Refuse { get; set; }
        public ConcurrentQueue<CloudRequest> Received { get; } = new ConcurrentQueue<CloudRequest>();

        public CloudServer(string folder) { Folder = Path.GetFullPath(folder); }

        public CloudServer Start(int port = 0)
        {
            if (port == 0) { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); }
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Loop);
            return this;
        }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                try { Handle(ctx); } catch { ctx.Response.StatusCode = 500; }
                ctx.Response.Close();
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var path = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/');
            if (req.HttpMethod == "GET")
            {
                var file = Path.GetFullPath(Path.Combine(Folder, path));
                if (!file.StartsWith(Folder) || !File.Exists(file)) { ctx.Response.StatusCode = 404; return; }
                Write(ctx, 200, File.ReadAllBytes(file));
                return;
            }
            var body = new MemoryStream();
            req.InputStream.CopyTo(body);
            var r = new CloudRequest { Method = req.HttpMethod, Path = path };
            var m = Regex.Match(req.ContentType ?? "", "boundary=\"?([^\";]+)");
            if (m.Success) ParseMultipart(body.ToArray(), m.Groups[1].Value, r);
            else r.Body = Encoding.UTF8.GetString(body.ToArray());
            Received.Enqueue(r);
            if (Refuse != null) { Write(ctx, 400, Encoding.UTF8.GetBytes(Refuse)); return; }
            var dir = Directory.CreateDirectory(Path.Combine(Folder, "uploads")).FullName;
            foreach (var f in r.Files.Values) File.WriteAllBytes(Path.Combine(dir, Path.GetFileName(f.FileName)), f.Data);
            var names = new List<string>();
            foreach (var f in r.Files.Values) names.Add("\"" + f.FileName + "\"");
            Write(ctx, 200, Encoding.UTF8.GetBytes("{\"stored\":[" + string.Join(",", names) + "]}"));
        }

        static void Write(HttpListenerContext ctx, int status, byte[] data)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
        }

        static void ParseMultipart(byte[] data, string boundary, CloudRequest r)
        {
            var text = Encoding.Latin1.GetString(data);
            foreach (var part in text.Split("--" + boundary))
            {
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0) continue;
                var head = part.Substring(0, split);
                var content = part.Substring(split + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                var name = Regex.Match(head, "(?<![\\w*])name=\"?([^\";\r\n]*)").Groups[1].Value;
                var fileName = Regex.Match(head, "(?<![\\w*])filename=\"?([^\";\r\n]*)");
                var bytes = Encoding.Latin1.GetBytes(content);
                if (fileName.Success) r.Files[name] = (fileName.Groups[1].Value, bytes);
                else r.Fields[name] = Encoding.UTF8.GetString(bytes);
            }
        }

        public void Dispose() { if (_listener.IsListening) _listener.Stop(); _listener.Close(); }
    }
}
