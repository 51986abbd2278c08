using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// A loopback HTTP listener on the given port or one chosen at run time: it answers a GET with the
/// file kept under the request's path and any other request with the JSON its answer function gives
/// for the request's body, 404 where there is none; it keeps what it received.
/// </summary>
public sealed class Listener : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();

    public Listener(int port = 0)
    {
        var probe = new TcpListener(IPAddress.Loopback, port);
        probe.Start();
        port = ((IPEndPoint) probe.LocalEndpoint).Port;
        probe.Stop();

        Endpoint = new Uri($"http://127.0.0.1:{port}/");
        _listener.Prefixes.Add(Endpoint.ToString());
        _listener.Start();
        Task.Run(Serve);
    }

    public Uri Endpoint { get; }

    public Func<string, string> Answer { get; set; } = _ => null;

    public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

    public BlockingCollection<(string Method, Uri Url, string Body, NameValueCollection Headers)> Requests { get; } =
        new BlockingCollection<(string, Uri, string, NameValueCollection)>();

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

            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            Requests.Add((context.Request.HttpMethod, context.Request.Url, body, context.Request.Headers));
            byte[] answer = null;
            if (context.Request.HttpMethod == "GET")
            {
                Files.TryGetValue(context.Request.Url.AbsolutePath, out answer);
            }
            else if (Answer(body) is string json)
            {
                answer = Encoding.UTF8.GetBytes(json);
                context.Response.ContentType = "application/json";
            }

            if (answer == null)
            {
                context.Response.StatusCode = 404;
                answer = new byte[0];
            }

            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
