/*
 * Collects the running product's identity for IProductInstance: constant names and ids, the
 * current process's executable path, version and release from the entry assembly, and string value
 * providers. Every field is readonly and set once in the constructor. Channel is read from the
 * system data container during construction and wrapped as a plain string, so later changes to the
 * stored value never reach it. The device hash provider is instead built over that same container
 * by the instance-id factories.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Velbelor.Client.Interface.Infrastructure;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Security.Instance;
using Foundation.Extensions;
using Foundation.Sdk;

namespace Velbelor.Client.Interface.Product
{
    internal sealed class ProductInstance : StaticProductInfo, IProductInstance, IStaticProductInfo
    {
        private readonly string fullImageName;
        private readonly string displayName;
        private readonly ICollection<string> alternativeCanonicalNames;
        private readonly string brand;
        private readonly Version version;
        private readonly int release;
        private readonly string packageId;
        private readonly IValueProvider<string> channel;
        private readonly IValueProvider<string> serviceDiscoveryChannel;
        private readonly IValueProvider<string> tag;
        private readonly IValueProvider<string> deviceHash;

        public ProductInstance(IDataContainerCatalog dataContainerCatalog)
        {
            // Checked first because the channel read and the device hash below both use its
            // SystemDataContainer.
            Guard.NotNull(dataContainerCatalog, "");
            // Fetched once and shared by the version and release lookups below.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // MainModule can be null; the null-conditional then yields null, and the fallback
            // stores an empty string rather than throwing.
            fullImageName = Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;
            displayName = "";
            // ReadOnlyCollection rejects Add, Remove and Clear with NotSupportedException, so
            // holders of the ICollection cannot change the names.
            alternativeCanonicalNames = Array.AsReadOnly(new[] { "" });
            brand = "";
            packageId = "";
            version = AssemblyExtensions.GetProductVersionShort(entryAssembly);
            release = AssemblyExtensions.GetProductRelease(entryAssembly);
            channel = ValueProvider.Create<string>(ReadChannel(dataContainerCatalog));
            serviceDiscoveryChannel = ValueProvider.Create<string>(string.Empty);
            tag = ValueProvider.Create<string>(string.Empty);
            deviceHash = InstanceIdFactory.CreateValueProvider("", InstanceIdVersionFactory.CreateVersionProvider(dataContainerCatalog.SystemDataContainer), true);
        }

        public string FullImageName
        {
            get { return fullImageName; }
        }

        public string DisplayName
        {
            get { return displayName; }
        }

        public ICollection<string> AlternativeCanonicalNames
        {
            get { return alternativeCanonicalNames; }
        }

        public string Brand
        {
            get { return brand; }
        }

        public Version Version
        {
            get { return version; }
        }

        public int Release
        {
            get { return release; }
        }

        public string PackageId
        {
            get { return packageId; }
        }

        public IValueProvider<string> Channel
        {
            get { return channel; }
        }

        public IValueProvider<string> ServiceDiscoveryChannel
        {
            get { return serviceDiscoveryChannel; }
        }

        public IValueProvider<string> Tag
        {
            get { return tag; }
        }

        public IValueProvider<string> DeviceHash
        {
            get { return deviceHash; }
        }

        private static string ReadChannel(IDataContainerCatalog dataContainerCatalog)
        {
            // Returns the valuable's Value at call time; the returned string keeps no link back to
            // the container.
            return DataContainerExtensions.CreateValuable<string>(dataContainerCatalog.SystemDataContainer, "", string.Empty).Value;
        }
    }
}
