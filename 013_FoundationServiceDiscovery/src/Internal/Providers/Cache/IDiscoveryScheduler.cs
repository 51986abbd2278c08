/*
 * Queues discovery of the given sections, chosen by metadata, for a virtual VPN location, and
 * returns nothing to wait on.
 */
#region

using System.Collections.Generic;
using Foundation.Common.Data;
using Foundation.Common.Vpn;

#endregion

namespace Foundation.ServiceDiscovery.Internal.Providers.Cache
{
    internal interface IDiscoveryScheduler
    {
        void Schedule(VpnLocation virtualLocation, IReadOnlyCollection<SectionMetadata> items);
    }
}
