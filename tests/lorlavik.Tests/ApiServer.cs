using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace GardeRo.Tests
{
    /// <summary>
    /// The provider's web API on 127.0.0.1: each path answers with the reply the test set; every
    /// request is kept as "METHOD /path token body".
    /// </summary>
    internal sealed class ApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _replies = new Dictionary<string, string>();
        public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();
        public readonly string BaseAddress;

        public ApiServer()
        {
            BaseAddress = "http://127.0.0.1:" + BraroTor.Client.Common.Tests.TcpHosts.FreePort() + "/v1";
            _listener.Prefixes.Add(BaseAddress + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Reply(string path, string json)
        {
            lock (_replies) _replies[path] = json;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var path = context.Request.Url.AbsolutePath.Substring("/v1".Length);
                using (var reader = new StreamReader(context.Request.InputStream))
                    Requests.Add(context.Request.HttpMethod + " " + path + " " + context.Request.Headers["X-Authorization"] + " " + reader.ReadToEnd());

                string json;
                lock (_replies) _replies.TryGetValue(path, out json);
                context.Response.StatusCode = json == null ? 404 : 200;
                var body = Encoding.UTF8.GetBytes(json ?? "{}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
