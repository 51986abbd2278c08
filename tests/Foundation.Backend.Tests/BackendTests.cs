using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Foundation.Backend.Elite;
using Foundation.Common.Data;
using Foundation.Common.Diagnostics;
using Foundation.Common.Data.Persistence;
using Foundation.Composition;
using Foundation.Sdk.Composition;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Tests;
using Foundation.UnifiedApi;
using Foundation.Update.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Foundation.Backend.Tests
{
    public class BackendTests : IDisposable
    {
        private readonly Listener _listener = new Listener();
        private readonly Listener _discovery = new Listener();
        private readonly Valuable<Bool> _useDirectEndpoint = Valuable.Create(Bool.False);
        private readonly IServiceRegistry _registry;

        public BackendTests()
        {
            var catalog = new ValueProviderCatalog();
            catalog.Register(Symbols.UseDirectEndpointPropertyName, _useDirectEndpoint);
            _registry = DiscoveryHost.Start(_discovery.Endpoint,
                ServiceModule.Create(x =>
                {
                    x.RegisterInstance<IValueProviderCatalog>(catalog);
                    x.RegisterInstance<IDataContainer>(new MemoryContainer());
                    x.RegisterSingleton<IComputerSystem, ComputerSystem>();
                }),
                new BackendModule());

            // The endpoints that service discovery found last time point at the listener.
            _registry.GetInstance<IServiceDiscoveryCache>().UpdateObject<ICollection<Uri>>(Symbols.CachedEndpointsKey, new[] { _listener.Endpoint });
        }

        public void Dispose()
        {
            _registry.Dispose();
            _listener.Dispose();
            _discovery.Dispose();
        }

        private IApiClient Client => _registry.GetInstance<IApiClient>();

        [Fact]
        public async Task A_call_is_posted_to_the_configured_address_with_the_client_metadata()
        {
            _listener.Answer = _ => "{\"result\":{\"anonymous\":false,\"login\":\"user@mail.example\"}}";

            var status = await Client.QuerySubscription();

            Assert.False(status.IsAnonymous);
            Assert.Equal("user@mail.example", status.Login);
            Assert.True(_listener.Requests.TryTake(out var request, TimeSpan.FromSeconds(5)));
            Assert.Equal("POST", request.Method);
            Assert.Equal("/subscription", request.Url.AbsolutePath);
            var metadata = JObject.Parse(request.Body)["metadata"];
            Assert.Equal("hash-1", metadata.Value<string>("device_hash"));
            Assert.Equal("2.3.4-velbelor-5", metadata.Value<string>("package_name"));
            Assert.Equal("2.3.4.5", metadata.Value<string>("package_version"));
            Assert.Equal("stable", metadata.Value<string>("tag"));
            Assert.Equal(CultureInfo.CurrentCulture.TwoLetterISOLanguageName, metadata.Value<string>("language"));
        }

        [Fact]
        public async Task The_token_issued_at_sign_in_goes_with_the_next_calls()
        {
            _listener.Answer = body => body.Contains("credentials")
                ? "{\"result\":{\"anonymous\":false,\"login\":\"user@mail.example\"},\"token\":\"token-1\"}"
                : "{\"result\":\"Confirmed\"}";

            await Client.SignIn(new SignInInfo { Login = "user@mail.example", Password = "secret" });
            var linked = await Client.LinkDevice("user@mail.example");

            Assert.Equal(DeviceLinkStatus.Confirmed, linked);
            Assert.True(_listener.Requests.TryTake(out var signIn, TimeSpan.FromSeconds(5)));
            Assert.Equal("secret", JObject.Parse(signIn.Body)["credentials"].Value<string>("password"));
            Assert.True(_listener.Requests.TryTake(out var link, TimeSpan.FromSeconds(5)));
            Assert.Equal("Bearer token-1", link.Headers["Authorization"]);
        }

        [Fact]
        public async Task A_call_that_cannot_reach_the_backend_fails_with_UnifiedApiException()
        {
            var client = Client;
            _listener.Dispose();

            await Assert.ThrowsAsync<UnifiedApiException>(() => client.SignOut());
        }

        [Fact]
        public void Using_the_direct_endpoint_switches_the_address_to_it()
        {
            var configuration = _registry.GetInstance<IApiClientConfiguration>();
            Assert.Equal(_listener.Endpoint, configuration.Endpoint.Value);

            _useDirectEndpoint.Value = Bool.True;

            Assert.Equal(ApiClient.DefaultDirectEndpoints[0], configuration.Endpoint.Value);
        }

        [Fact]
        public void The_direct_endpoint_chosen_before_start_is_used_from_the_start()
        {
            _useDirectEndpoint.Value = Bool.True;

            var configuration = _registry.GetInstance<IApiClientConfiguration>();

            Assert.Equal(ApiClient.DefaultDirectEndpoints[0], configuration.Endpoint.Value);
        }
    }
}
