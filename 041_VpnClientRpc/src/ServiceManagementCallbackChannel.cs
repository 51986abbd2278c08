using System.ServiceModel;
using Foundation.Common;
using Foundation.Common.Rpc;
using Foundation.Common.Rpc.Subscription;
using Foundation.Rpc;
using Vpn.Common.Rpc;

namespace Vpn.Client.Rpc
{
    /// <summary>
    /// The client's end of the duplex channel: raises each callback of the service as the
    /// <see cref="IServiceManagement"/> event of the same name (subscriptions on the proxy land here).
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal sealed class ServiceManagementCallbackChannel : IServiceManagementCallback, ICallbackChannel, ICallbackEvents
    {
        public event ValueEventHandler<ConnectionState> ConnectionStateChanged;

        public event ValueEventHandler<BandwidthStatus> BandwidthStatusChanged;

        public event ValueEventHandler<BandwidthNotificationData> BandwidthNotification;

        public event ValueEventHandler<(FeatureKey feature, bool isEnabled)> FeatureChanged;

        public event ValueEventHandler<UserTrafficStatistics[]> UserTrafficChanged;

        public void OnConnectionStateChanged(ConnectionState state) => ConnectionStateChanged.SafeEmit(this, state);

        public void OnBandwidthStatusChanged(BandwidthStatus status) => BandwidthStatusChanged.SafeEmit(this, status);

        public void OnBandwidthNotification(BandwidthNotificationData notification) => BandwidthNotification.SafeEmit(this, notification);

        public void OnFeatureChanged(FeatureKey feature, bool isEnabled) => FeatureChanged.SafeEmit(this, (feature, isEnabled));

        public void OnUserTrafficChanged(UserTrafficStatistics[] statistics) => UserTrafficChanged.SafeEmit(this, statistics);
    }
}
