using System.Collections.Generic;
using JetBrains.Annotations;

namespace Foundation.Vpn.Ipsec.Ras
{
    /// <summary>
    /// A catalog of available connections.
    /// </summary>
    internal interface IConnectionCatalog
    {
        /// <summary>
        /// Enumerate all active connections.
        /// </summary>
        /// <returns>Enumerable of active connections.</returns>
        [NotNull]
        IEnumerable<IConnection> EnumerateActiveConnections();
    }
}
