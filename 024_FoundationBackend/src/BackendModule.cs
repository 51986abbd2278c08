using System;
using Foundation.Annotations;
using Foundation.Backend.Elite;
using Foundation.Common;
using Foundation.Composition;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Gpr;

namespace Foundation.Backend
{
    /// <summary>
    /// Registers the backend API client and its configuration; the configuration is initialized
    /// when the registry creates it. The bypass endpoints of each uapi section service discovery
    /// serves, asked for at start, go to the configuration.
    /// </summary>
    [PublicAPI]
    public sealed class BackendModule : ICompositionModule
    {
        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            registrar.RegisterSingleton(new[] { typeof(IApiClientConfiguration), typeof(IApiClientConfigurationInternal) }, typeof(ApiClientConfiguration));
            registrar.RegisterSingleton<IApiClient, ApiClient>();
            registrar.AppendToSingletonCollection<IModuleScopeService, UapiEndpointsUpdateService>();
        }

        /// <summary>
        /// Asks service discovery for the uapi section at start and hands the bypass endpoints of
        /// each one that arrives to the configuration, which caches them where its Initialize looks.
        /// </summary>
        private sealed class UapiEndpointsUpdateService : IModuleScopeService, IDisposable
        {
            private readonly IServiceRegistry _registry;
            private readonly IServiceConfigurationDiscoverer<UApi> _discoverer;

            /// <param name="registry">Gives the configuration when endpoints arrive, so it is still
            /// created on first use.</param>
            public UapiEndpointsUpdateService([NotNull] IServiceRegistry registry, [NotNull] IServiceConfigurationDiscoverer<UApi> discoverer)
            {
                _registry = Check.NotNull(registry, nameof(registry));
                _discoverer = Check.NotNull(discoverer, nameof(discoverer));
            }

            public void Initialize()
            {
                _discoverer.ConfigurationChanged += HandleConfigurationChanged;
                // A section discovery serves arrives through ConfigurationChanged; the default
                // given when it serves none is not handed on.
                _ = _discoverer.QueryConfigurationAsync();
            }

            public void Dispose()
            {
                _discoverer.ConfigurationChanged -= HandleConfigurationChanged;
            }

            private void HandleConfigurationChanged(object sender, ValueEventArgs<UApi> e)
            {
                var endpoints = e.Value.Endpoints.Bypass;
                if (endpoints?.Count > 0)
                {
                    _registry.GetInstance<IApiClientConfigurationInternal>().OnEndpointsDiscovered(endpoints);
                }
            }
        }
    }
}
