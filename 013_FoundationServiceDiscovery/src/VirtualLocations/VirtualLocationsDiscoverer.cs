/*
 * Binds virtual location settings to the "virtual_locations" section. When discovery fails, the
 * default is rebuilt on each access from the embedded location list. Each location's code and
 * sublocations are copied recursively into VirtualLocation nodes.
 */
using System.Linq;
using Foundation.Common.Vpn;
using Foundation.ServiceDiscovery.Internal.Embedded;
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.VirtualLocations
{
    internal sealed class VirtualLocationsDiscoverer : ServiceConfigurationDiscoverer<VirtualLocationsSettings>
    {
        public VirtualLocationsDiscoverer(IServiceDiscoverySource serviceDiscoverySource,
            IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override VirtualLocationsSettings DefaultConfiguration
        {
            get
            {
                return new VirtualLocationsSettings
                {
                    Locations = ServiceDiscoveryResource.VirtualLocations
                        .Select(CreateVirtualLocation)
                        .ToArray()
                };
            }
        }

        protected override string SectionKey
        {
            get { return "virtual_locations"; }
        }

        /// <summary>
        /// Recursion ends at locations with no sublocations, which yield an empty Children array;
        /// only Code and Children are copied.
        /// </summary>
        private static VirtualLocation CreateVirtualLocation([NotNull] VpnLocation location)
        {
            return new VirtualLocation
            {
                Code = location.Code,
                Children = location.SubLocations
                    .Select(CreateVirtualLocation)
                    .ToArray()
            };
        }
    }
}
