using System;
using System.Collections.Generic;
using System.IO;
using Foundation.Common.Data;
using Foundation.Common.Security.Instance;
using Foundation.Sdk;

namespace Vpn.Service
{
    /// <summary>
    /// The product as the service knows it. Its names are hidden strings in the client's product
    /// classes (023 StaticProductInfo and ProductInstance carry them empty); the service carries the
    /// same empty names, so both ends compute the same RPC address. The image and version are the
    /// service executable's; the device hash is the client's: the machine name hashed with SHA-1.
    /// The common data folder is the product's under the machine's common application data unless
    /// given.
    /// </summary>
    internal sealed class ServiceProduct : IProductInstance, IPathCatalog
    {
        public ServiceProduct(string applicationCommonDataPath = null)
        {
            Version = typeof(ServiceProduct).Assembly.GetName().Version;
            FullImageName = typeof(ServiceProduct).Assembly.Location;
            ApplicationCommonDataPath = applicationCommonDataPath
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PrimaryCanonicalName);
            DeviceHash = InstanceIdFactory.CreateValueProvider(string.Empty, ValueProvider.Create((byte)0), true);
        }

        public string PrimaryCanonicalName => string.Empty;

        public string FullImageName { get; }

        public string DisplayName => string.Empty;

        public ICollection<string> AlternativeCanonicalNames { get; } = Array.AsReadOnly(new[] { string.Empty });

        public string Brand => string.Empty;

        public Version Version { get; }

        public int Release => Version.Revision;

        public string PackageId => string.Empty;

        public IValueProvider<string> Channel { get; } = ValueProvider.Create(string.Empty);

        public IValueProvider<string> ServiceDiscoveryChannel { get; } = ValueProvider.Create(string.Empty);

        public IValueProvider<string> Tag { get; } = ValueProvider.Create(string.Empty);

        public IValueProvider<string> DeviceHash { get; }

        public string ApplicationCommonDataPath { get; }

        public string WriteRootCommonDataPath => ApplicationCommonDataPath;
    }
}
