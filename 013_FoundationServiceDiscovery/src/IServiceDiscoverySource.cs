/*
 * Fetches the requested sections for a virtual VPN location in one cancellable async call, with
 * each section chosen by its metadata.
 */
#region

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common.Vpn;

#endregion

namespace Foundation.ServiceDiscovery
{
    public interface IServiceDiscoverySource
    {
        Task<ICollection<Section>> QuerySections(VpnLocation virtualLocation, IReadOnlyCollection<SectionMetadata> items, CancellationToken cancellationToken);
    }
}
