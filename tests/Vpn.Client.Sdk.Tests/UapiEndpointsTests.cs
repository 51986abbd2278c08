using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Backend;
using Foundation.Composition;
using Foundation.ServiceDiscovery;
using Xunit;

namespace Vpn.Client.Sdk.Tests
{
    /// <summary>
    /// The backend's address as service discovery gives it, with no quirk: a loopback listener
    /// serves discovery a uapi section naming the /uapi/ path of another, which answers the backend's calls.
    /// </summary>
    [Collection("rpc")]
    public class UapiEndpointsTests : IDisposable
    {
        private readonly Listener _discovery = new Listener();
        private readonly Listener _api = new Listener { Answer = _ => "{\"result\":{\"anonymous\":true}}" };
        private readonly Product _product = new Product("VelbelorTest" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public UapiEndpointsTests()
        {
            WindowsOnly.Patch();
            _discovery.Answer = _ => "{\"sections\":{\"uapi\":{\"meta\":{\"id\":\"uapi-1\",\"timestamp\":1600000000},\"value\":{\"endpoints\":{\"antiblk\":[\"" + _api.Endpoint + "uapi/\"]}}}}}";
            SdkHost.PointAddressesAt(_discovery.Endpoint);
        }

        public void Dispose()
        {
            _discovery.Dispose();
            _api.Dispose();
            SdkHost.DeleteUserKey(_product.PrimaryCanonicalName);
            if (Directory.Exists(_dataPath))
            {
                Directory.Delete(_dataPath, true);
            }
        }

        [Fact]
        public async Task A_uapi_section_from_service_discovery_moves_the_backend_calls_to_its_address_also_after_a_restart()
        {
            var api = new Uri(_api.Endpoint, "uapi/");
            using (var registry = SdkBootstrapper.BuildServiceRegistry(_product, registrar => SdkHost.ProductModules(registrar, _product, _dataPath)))
            {
                Assert.True(SdkHost.WaitFor(() => registry.GetInstance<IApiClientConfiguration>().Endpoint.Value == api));

                await registry.GetInstance<IApiClient>().QuerySubscription();

                Assert.Equal("/uapi/subscription", _api.Requests.Single().Url.AbsolutePath);
                Assert.True(registry.GetInstance<IServiceDiscoveryCache>().TryGetObject("CachedEndpointsKey", out ICollection<Uri> cached));
                Assert.Equal(new[] { api }, cached);
            }

            // The next start, over the same user data container, while discovery does not answer.
            _discovery.Dispose();
            using (var registry = SdkBootstrapper.BuildServiceRegistry(_product, registrar => SdkHost.ProductModules(registrar, _product, _dataPath)))
            {
                await registry.GetInstance<IApiClient>().QuerySubscription();

                Assert.Equal(new[] { "/uapi/subscription", "/uapi/subscription" }, _api.Requests.Select(x => x.Url.AbsolutePath));
            }
        }
    }
}
