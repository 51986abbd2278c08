/*
 * Contract for one configuration type: a fallback value, a cancellable async query for a VPN
 * location, and an event that carries the new value.
 */
#region

using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Vpn;

#endregion

namespace Foundation.ServiceDiscovery
{
    public interface IServiceConfigurationDiscoverer<TEntity>
    {
        TEntity DefaultConfiguration { get; }

        Task<TEntity> QueryConfigurationAsync(VpnLocation location, CancellationToken cancellationToken);

        event EventHandler<ValueEventArgs<TEntity>> ConfigurationChanged;
    }
}
