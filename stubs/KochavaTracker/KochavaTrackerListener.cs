// Stand-in for the Kochava attribution tracker (its JSON track endpoint): a loopback HTTP listener on a port
// chosen at run time that records the body of each POST and answers {"success":1}.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace KochavaTracker
{
    public sealed class KochavaTrackerListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public KochavaTrackerListener()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();

            Endpoint = new Uri($"http://127.0.0.1:{port}/track/json");
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// The address the tracking calls go to.
        /// </summary>
        public Uri Endpoint { get; }

        /// <summary>
        /// The bodies of the calls received.
        /// </summary>
        public BlockingCollection<string> Calls { get; } = new BlockingCollection<string>();

        public void Dispose() => _listener.Close();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    Calls.Add(reader.ReadToEnd());
                }

                var answer = context.Request.HttpMethod == "POST" ? Encoding.UTF8.GetBytes("{\"success\":1}") : new byte[0];
                context.Response.StatusCode = context.Request.HttpMethod == "POST" ? 200 : 405;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }
    }
}
