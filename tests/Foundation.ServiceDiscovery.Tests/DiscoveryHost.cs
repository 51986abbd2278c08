using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Foundation.Common.Data;
using Foundation.Common.Events;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Networking;
using Foundation.Premium;
using Foundation.Sdk;
using Foundation.Sdk.Composition;
using Foundation.ServiceDiscovery.Internal.Embedded;
using Foundation.Tracking;

namespace Foundation.ServiceDiscovery.Tests
{
    /// <summary>
    /// A loopback HTTP listener on a port chosen at run time: it answers a GET with the file kept
    /// under the request's path (404 when there is none) and any other request with the JSON its
    /// answer function gives for the request's body; it keeps what it received.
    /// </summary>
    public sealed class Listener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public Listener()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();

            Endpoint = new Uri($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add(Endpoint.ToString());
            _listener.Start();
            Task.Run(Serve);
        }

        public Uri Endpoint { get; }

        public Func<string, string> Answer { get; set; } = _ => "{}";

        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

        public BlockingCollection<(string Method, Uri Url, string Body, string Authorization)> Requests { get; } =
            new BlockingCollection<(string, Uri, string, string)>();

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

                Requests.Add((context.Request.HttpMethod, context.Request.Url, body, context.Request.Headers["Authorization"]));
                byte[] answer;
                if (context.Request.HttpMethod == "GET")
                {
                    if (!Files.TryGetValue(context.Request.Url.AbsolutePath, out answer))
                    {
                        context.Response.StatusCode = 404;
                        answer = new byte[0];
                    }
                }
                else
                {
                    answer = Encoding.UTF8.GetBytes(Answer(body));
                    context.Response.ContentType = "application/json";
                }

                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }

    public sealed class Product : IProductInstance
    {
        public string PrimaryCanonicalName => "Velbelor";
        public string FullImageName => "velbelor.exe";
        public string DisplayName => "Velbelor";
        public ICollection<string> AlternativeCanonicalNames { get; } = new string[0];
        public string Brand => "Velbelor";
        public Version Version => new Version(2, 3, 4, 5);
        public int Release => 5;
        public string PackageId => "2.3.4-velbelor-5";
        public IValueProvider<string> Channel { get; } = ValueProvider.Create("stable");
        public IValueProvider<string> ServiceDiscoveryChannel { get; } = ValueProvider.Create("sd-stable");
        public IValueProvider<string> Tag { get; } = ValueProvider.Create("tag");
        public IValueProvider<string> DeviceHash { get; } = ValueProvider.Create("hash-1");
    }

    public sealed class NetworkEvents : INetworkEvents
    {
        public event EventHandler ConnectivityChanged;
    }

    public sealed class FreeUser : IUserStatus
    {
        public bool IsPremium => false;
    }

    /// <summary>
    /// Keeps the tracked events.
    /// </summary>
    public sealed class EventRecorder : IMetaEventTracker
    {
        public ConcurrentQueue<object> Events { get; } = new ConcurrentQueue<object>();

        public void Track<TEvent>(TEvent instance)
            where TEvent : class, IMetaEvent<TEvent>
        {
            Events.Enqueue(instance);
        }
    }

    public static class DiscoveryHost
    {
        /// <summary>
        /// Points the embedded service discovery addresses at <paramref name="endpoint"/> and
        /// composes the registry with ServiceDiscoveryModule and what it needs from its host.
        /// </summary>
        public static IServiceRegistry Start(Uri endpoint, params ICompositionModule[] modules)
        {
            var addresses = ServiceDiscoveryResource.ServiceDiscoveryEndpoints;
            for (var i = 0; i < addresses.Length; i++)
            {
                addresses[i] = new Uri(endpoint, "v1/sdapi");
            }

            var compositor = Compositor.Create("root")
                .AddModule(ServiceModule.Create(x =>
                {
                    x.RegisterInstance<IProductInstance>(new Product());
                    x.RegisterInstance<INetworkEvents>(new NetworkEvents());
                    x.RegisterInstance<IMetaEventTracker>(new EventRecorder());
                    x.RegisterInstance<IUserStatus>(new FreeUser());
                    x.RegisterSingleton<IEventBus, EventBus>();
                }))
                .AddModule(new ServiceDiscoveryModule());

            foreach (var module in modules)
            {
                compositor.AddModule(module);
            }

            return compositor.Build();
        }

        /// <summary>
        /// A discovery document with one section per (key, value JSON) pair.
        /// </summary>
        public static string Document(params (string Key, string Value)[] sections)
        {
            var parts = new List<string>();
            foreach (var (key, value) in sections)
            {
                parts.Add($"\"{key}\":{{\"meta\":{{\"id\":\"{key}-1\",\"timestamp\":1600000000}},\"value\":{value}}}");
            }

            return "{\"sections\":{" + string.Join(",", parts) + "}}";
        }
    }
}
