using System.Collections.Generic;
using Foundation.Common.Data;
using Foundation.Common.Networking;

namespace Foundation.Vpn
{
    /// <summary>
    /// A prepared connection attempt of one protocol, to be handed to that protocol's ConnectAsync.
    /// </summary>
    public interface IVpnConnectionAttemptInfo
    {
        VpnOptions Options { get; }

        string Protocol { get; }

        VpnConnectionProperties Properties { get; }

        /// <summary>
        /// The protocol's configuration as it goes into reports.
        /// </summary>
        DynamicBag Configuration { get; }

        bool UnifiedSd { get; }

        IReadOnlyCollection<NetworkAdapter> NetworkAdapters { get; }
    }
}
