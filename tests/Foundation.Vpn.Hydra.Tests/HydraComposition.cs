using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Networking;
using Foundation.Common.Vpn;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Networking;
using Foundation.Sdk;
using Foundation.Sdk.Features;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Experiments;
using Foundation.Vpn.Identity;
using Newtonsoft.Json.Linq;

namespace Foundation.Vpn.Hydra.Tests
{
    /// <summary>
    /// HydraModule composed with the services it takes from other modules; the outside ones
    /// (service discovery, product, identity) answer from the test's data.
    /// </summary>
    internal sealed class HydraComposition : ICompositionModule
    {
        public HydraComposition(string directory, params Section[] sections)
        {
            Directory = directory;
            Source = new DiscoverySource(sections);
        }

        public string Directory { get; }

        public DiscoverySource Source { get; }

        public IServiceRegistry Build()
        {
            return Compositor.Create("test").AddModule(this).AddModule(new HydraModule()).Build();
        }

        public void Register(ICompositionRegistrar registrar)
        {
            registrar.RegisterInstance<IServiceDiscoverySource>(Source);
            registrar.RegisterInstance<IServiceConfigurationDiscoverer<ExperimentsData>>(new Experiments());
            var product = new Product(Path.Combine(Directory, "app.exe"), Path.Combine(Directory, "data"));
            registrar.RegisterInstance<IProductInstance>(product);
            registrar.RegisterInstance<IPathCatalog>(product);
            registrar.RegisterInstance<IAuthorizationStringBuilderFactory>(new AuthorizationStrings());
            registrar.RegisterInstance<IFeatureManager>(new Features());
            registrar.RegisterInstance<INetworkInterfaceCatalog>(new Interfaces());
        }

        public static Section Section(string key, string json) => new Section(SectionMetadata.Create(key), JToken.Parse(json));

        internal sealed class DiscoverySource : IServiceDiscoverySource
        {
            private readonly Section[] _sections;

            public DiscoverySource(Section[] sections)
            {
                _sections = sections;
            }

            public List<VpnLocation> Locations { get; } = new List<VpnLocation>();

            public Task<ICollection<Section>> QuerySections(VpnLocation virtualLocation, IReadOnlyCollection<SectionMetadata> items, CancellationToken cancellationToken)
            {
                Locations.Add(virtualLocation);
                ICollection<Section> found = _sections.Where(x => items.Any(item => item.Key == x.Metadata.Key)).ToList();
                return Task.FromResult(found);
            }
        }

        private sealed class Experiments : IServiceConfigurationDiscoverer<ExperimentsData>
        {
            public ExperimentsData DefaultConfiguration => new ExperimentsData();

            public Task<ExperimentsData> QueryConfigurationAsync(VpnLocation location, CancellationToken cancellationToken) => Task.FromResult(new ExperimentsData());

            public event EventHandler<ValueEventArgs<ExperimentsData>> ConfigurationChanged;
        }

        private sealed class Product : IProductInstance, IPathCatalog
        {
            public Product(string fullImageName, string dataPath)
            {
                FullImageName = fullImageName;
                WriteRootCommonDataPath = dataPath;
            }

            public string PrimaryCanonicalName => "Product";
            public string FullImageName { get; }
            public string DisplayName => "Product";
            public ICollection<string> AlternativeCanonicalNames { get; } = new List<string>();
            public string Brand => "brand";
            public Version Version => new Version(1, 2, 3, 4);
            public int Release => 1;
            public string PackageId => "package";
            public IValueProvider<string> Channel => Value("stable");
            public IValueProvider<string> ServiceDiscoveryChannel => Value("stable");
            public IValueProvider<string> Tag => Value("tag");
            public IValueProvider<string> DeviceHash => Value("device-hash");
            public string ApplicationCommonDataPath => WriteRootCommonDataPath;
            public string WriteRootCommonDataPath { get; }

            private static IValueProvider<string> Value(string value) => ValueProvider.Create(value);
        }

        /// <summary>
        /// Builds "protocol|endpoint|domain" from what the protocol hands it.
        /// </summary>
        private sealed class AuthorizationStrings : IAuthorizationStringBuilderFactory
        {
            public IAuthorizationStringBuilder Create(VpnOptions options, VpnConnectionProperties properties) => new Builder();

            private sealed class Builder : IAuthorizationStringBuilder
            {
                private string _protocol, _endPoint, _domain;

                public void Protocol(Protocol protocol) => _protocol = protocol.ToString();

                public void ServerEndPoint(IPEndPoint endPoint) => _endPoint = endPoint.ToString();

                public void ServerDomain(string domain) => _domain = domain;

                public string Build() => $"{_protocol}|{_endPoint}|{_domain}";

                public void Dispose()
                {
                }
            }
        }

        private sealed class Features : IFeatureManager
        {
            public event EventHandler<FeatureChangedEventArgs> FeatureChanged;

            public bool IsFeatureEnabled(FeatureKey featureKey) => false;
        }

        private sealed class Interfaces : INetworkInterfaceCatalog
        {
            public IEnumerable<NetworkInterface> GetAllNetworkInterfaces() => new NetworkInterface[0];

            public bool TryGetNetworkInterface(NetworkInterfaceIndex index, out NetworkInterface networkInterface)
            {
                networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => NetworkInterfaceIndexExtensions.HasIndex(x, index));
                return networkInterface != null;
            }

            public bool HasActiveTunnelConnections() => false;
        }
    }
}
