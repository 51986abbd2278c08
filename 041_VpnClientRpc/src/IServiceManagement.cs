using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Rpc;
using Foundation.Common.Rpc.Subscription;
using Vpn.Common.Rpc;

namespace Vpn.Client.Rpc
{
    /// <summary>
    /// The VPN service as the client sees it. Calls go to the operation of the same name of
    /// <see cref="IServiceManagementChannel"/> and open the link on first use; a call that cannot reach
    /// the service throws a Foundation.Rpc.Client.ServiceCommunicationException. The events come from
    /// the service's callbacks.
    /// </summary>
    public interface IServiceManagement : IServiceManagementEvents
    {
        event ValueEventHandler<ConnectionState> ConnectionStateChanged;

        event ValueEventHandler<BandwidthStatus> BandwidthStatusChanged;

        event ValueEventHandler<BandwidthNotificationData> BandwidthNotification;

        event ValueEventHandler<(FeatureKey feature, bool isEnabled)> FeatureChanged;

        ConnectionState GetConnectionState();

        /// <exception cref="Faults.VpnConnectionFaultException">The connection attempt failed.</exception>
        Task ConnectAsync(string locationCode, string reason);

        Task DisconnectAsync(string reason);

        bool IsFeatureEnabled(FeatureKey featureKey);

        string[] GetVpnProtocolOptions();

        void UpdateUserSettings(UserSettingsData settings);

        UserTrafficStatistics[] GetTrafficStatistics();

        Task<BandwidthStatus> QueryBandwidthFor24HoursAsync();
    }
}
