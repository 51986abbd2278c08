using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common.Networking;

namespace Foundation.Vpn
{
    /// <summary>
    /// A VPN protocol: it names the adapters it can use, prepares a connection attempt from the
    /// options, and connects.
    /// </summary>
    public interface IVpnProtocol
    {
        string Name { get; }

        Task<IVpnConnectionAttemptInfo> CreateConnectionAttemptAsync(VpnOptions options, ConnectionReportProperties reportProperties, IEnumerable<NetworkAdapter> adaptersToUse);

        Task<IReadOnlyCollection<NetworkAdapter>> GetSupportedNetworkAdaptersAsync();

        Task<IVpnConnection> ConnectAsync(IVpnConnectionAttemptInfo connectionAttemptInfo, IVpnConnectionLogConsumer connectionLogConsumer, CancellationToken cancellationToken);
    }
}
