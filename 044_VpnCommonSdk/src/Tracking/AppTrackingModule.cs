using System;
using System.Linq;
using Foundation.Analytics.GA.Parameters;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Web;
using Foundation.Composition;
using Foundation.Sdk;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Gpr;
using Vpn.Common.Sdk.Analytics;

namespace Vpn.Common.Sdk.Tracking
{
    /// <summary>
    /// Registers what the application's tracking takes from the application: the analytics
    /// parameters (the product's tracking id, the device hash as client id) and the channel
    /// Foundation.Tracking posts its events through. The channel starts at the first direct GPR
    /// endpoint of service discovery's defaults and follows the endpoints discovery serves. Service
    /// discovery reports through that tracking, so the channel is created without it and is handed the
    /// endpoints once the registry is built.
    /// </summary>
    [PublicAPI]
    public sealed class AppTrackingModule : ICompositionModule
    {
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            registrar.RegisterSingleton<IGoogleAnalyticsParameters, GoogleAnalyticsParameters>();
            registrar.RegisterSingleton(typeof(HttpChannel), _ => new HttpChannel(GprEndpoints.Default.Endpoints.Direct.First(),
                new ChannelParameters { Timeout = RequestTimeout }));
            registrar.AppendToSingletonCollection<IModuleScopeService, GprEndpointsUpdateService>();
        }

        /// <summary>
        /// Moves the channel to the first direct endpoint of each GPR section discovery serves.
        /// </summary>
        private sealed class GprEndpointsUpdateService : IModuleScopeService, IDisposable
        {
            private readonly HttpChannel _channel;
            private readonly IServiceConfigurationDiscoverer<GprEndpoints> _discoverer;

            public GprEndpointsUpdateService([NotNull] HttpChannel channel, [NotNull] IServiceConfigurationDiscoverer<GprEndpoints> discoverer)
            {
                _channel = Check.NotNull(channel, nameof(channel));
                _discoverer = Check.NotNull(discoverer, nameof(discoverer));
            }

            public void Initialize()
            {
                _discoverer.ConfigurationChanged += HandleConfigurationChanged;
            }

            public void Dispose()
            {
                _discoverer.ConfigurationChanged -= HandleConfigurationChanged;
            }

            private void HandleConfigurationChanged(object sender, ValueEventArgs<GprEndpoints> e)
            {
                var endpoint = e.Value.Endpoints.Direct?.FirstOrDefault();
                if (endpoint != null)
                {
                    _channel.UpdateBaseAddress(endpoint);
                }
            }
        }

        private sealed class GoogleAnalyticsParameters : IGoogleAnalyticsParameters
        {
            private readonly IAnalyticsInfo _analyticsInfo;
            private readonly IProductInstance _product;

            public GoogleAnalyticsParameters([NotNull] IAnalyticsInfo analyticsInfo, [NotNull] IProductInstance product)
            {
                _analyticsInfo = Check.NotNull(analyticsInfo, nameof(analyticsInfo));
                _product = Check.NotNull(product, nameof(product));
            }

            public string TrackingId => _analyticsInfo.TrackingId;

            public string Identification => _product.DeviceHash.Value;
        }
    }
}
