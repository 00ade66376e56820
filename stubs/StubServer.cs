// Stand-in for the two outside servers of the service: the system that AvantageClient reads and
// the sync server that it posts to. A POST stores its body under its path; a GET returns the body
// last stored under that path, or 404 when there is none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Stubs {
    public class StubServer {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, byte[]> bodies = new Dictionary<string, byte[]>();

        /// <summary>Listens on the prefix (http://localhost:PORT/) and serves on a background thread.</summary>
        public StubServer(string prefix) {
            this.listener.Prefixes.Add(prefix);
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args) {
            new StubServer(args[0]);
            Console.WriteLine("Stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Stop() {
            this.listener.Close();
        }

        private void Serve() {
            while (true) {
                HttpListenerContext context;
                try {
                    context = this.listener.GetContext();
                } catch (Exception) {
                    return; // closed by Stop
                }
                string path = context.Request.Url.AbsolutePath;
                byte[] body;
                if (context.Request.HttpMethod == "POST") {
                    using (MemoryStream copy = new MemoryStream()) {
                        context.Request.InputStream.CopyTo(copy);
                        this.bodies[path] = copy.ToArray();
                    }
                } else if (this.bodies.TryGetValue(path, out body)) {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                } else {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }
    }
}
