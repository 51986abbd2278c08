using Foundation.Common;
using Foundation.Common.Rpc.Subscription;

namespace Foundation.Vpn.BandwidthLimit
{
    /// <summary>
    /// Bandwidth notifications (thresholds, limit, reset) and status changes of the free daily
    /// traffic.
    /// </summary>
    public interface IBandwidthEvents
    {
        event ValueEventHandler<BandwidthNotificationData> BandwidthNotification;

        event ValueEventHandler<BandwidthStatus> BandwidthStatusChanged;
    }
}
