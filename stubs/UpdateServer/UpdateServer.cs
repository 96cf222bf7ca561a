// Stand-in for the Ralmeto update server (https://updates.example/), which can't be reached here:
// an HTTP server on 127.0.0.1 that offers one release file as the latest version. It serves
// /stable/latest.json, an envelope whose payload is the base64 of {version, url, sha256, size}
// built from the file when the server starts, and /stable/Ralmeto-<version>.exe, the file as it
// is at each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace CalbeRix.Stubs
{
    public sealed class UpdateServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string release, version;
        readonly byte[] manifest;
        public readonly int Port;

        public UpdateServer(string release, string version)
        {
            this.release = release; this.version = version;
            var bytes = File.ReadAllBytes(release);
            string hash;
            using (var sha = SHA256.Create()) hash = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
            var serializer = new JavaScriptSerializer();
            var latest = serializer.Serialize(new Dictionary<string, object> { { "version", version }, { "url", "https://updates.example/stable/Ralmeto-" + version + ".exe" }, { "sha256", hash }, { "size", bytes.LongLength } });
            manifest = Encoding.UTF8.GetBytes(serializer.Serialize(new Dictionary<string, object> { { "payload", Convert.ToBase64String(Encoding.UTF8.GetBytes(latest)) } }));
            // HttpListener can't pick a port itself, so a free one is taken from the system.
            var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                using (var response = context.Response)
                {
                    var path = context.Request.Url.AbsolutePath;
                    var body = path == "/stable/latest.json" ? manifest : path == "/stable/Ralmeto-" + version + ".exe" ? File.ReadAllBytes(release) : null;
                    if (body == null) { response.StatusCode = 404; continue; }
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        public void Dispose() { listener.Close(); }
    }
}
