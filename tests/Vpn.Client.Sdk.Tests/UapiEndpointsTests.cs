using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Foundation.Backend;
using Foundation.Composition;
using Foundation.ServiceDiscovery;
using Xunit;

namespace Vpn.Client.Sdk.Tests
{
    /// <summary>
    /// The backend's address as service discovery gives it, with no quirk: a loopback listener
    /// serves discovery a uapi section naming its /uapi/ path and answers the backend's calls.
    /// </summary>
    [Collection("rpc")]
    public class UapiEndpointsTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentQueue<string> _paths = new ConcurrentQueue<string>();
        private readonly Uri _endpoint;
        private readonly Product _product = new Product("VelbelorTest" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private bool _discoveryDown;

        public UapiEndpointsTests()
        {
            WindowsOnly.Patch();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _endpoint = new Uri($"http://127.0.0.1:{((IPEndPoint) probe.LocalEndpoint).Port}/");
            probe.Stop();
            _listener.Prefixes.Add(_endpoint.ToString());
            _listener.Start();
            Task.Run(Serve);
            SdkHost.PointAddressesAt(_endpoint);
        }

        public void Dispose()
        {
            _listener.Close();
            SdkHost.DeleteUserKey(_product.PrimaryCanonicalName);
            if (Directory.Exists(_dataPath))
            {
                Directory.Delete(_dataPath, true);
            }
        }

        [Fact]
        public async Task A_uapi_section_from_service_discovery_moves_the_backend_calls_to_its_address_also_after_a_restart()
        {
            var api = new Uri(_endpoint, "uapi/");
            using (var registry = SdkBootstrapper.BuildServiceRegistry(_product, registrar => SdkHost.ProductModules(registrar, _product, _dataPath)))
            {
                Assert.True(SdkHost.WaitFor(() => registry.GetInstance<IApiClientConfiguration>().Endpoint.Value == api));

                await registry.GetInstance<IApiClient>().QuerySubscription();

                Assert.Contains("/uapi/subscription", _paths);
                Assert.True(registry.GetInstance<IServiceDiscoveryCache>().TryGetObject("CachedEndpointsKey", out ICollection<Uri> cached));
                Assert.Equal(new[] { api }, cached);
            }

            // The next start, over the same user data container, while discovery does not answer.
            _discoveryDown = true;
            var before = _paths.Count;
            using (var registry = SdkBootstrapper.BuildServiceRegistry(_product, registrar => SdkHost.ProductModules(registrar, _product, _dataPath)))
            {
                await registry.GetInstance<IApiClient>().QuerySubscription();

                Assert.Equal("/uapi/subscription", _paths.Skip(before).First(x => x.EndsWith("/subscription")));
            }
        }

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

                var path = context.Request.Url.AbsolutePath;
                _paths.Enqueue(path);
                if (_discoveryDown && path.StartsWith("/ServiceDiscoveryEndpoints/"))
                {
                    context.Response.Abort();
                    continue;
                }

                var answer = Encoding.UTF8.GetBytes(path.StartsWith("/ServiceDiscoveryEndpoints/")
                    ? "{\"sections\":{\"uapi\":{\"meta\":{\"id\":\"uapi-1\",\"timestamp\":1600000000},\"value\":{\"endpoints\":{\"antiblk\":[\"" + _endpoint + "uapi/\"]}}}}}"
                    : "{\"result\":{\"anonymous\":true}}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }
    }
}
