/*
 * Relays bandwidth events from the service-management RPC client to subscribers of the bandwidth
 * interfaces. The constructor subscribes to the two service-management events, and Dispose removes
 * the same handlers, so the relay must be disposed to stop receiving them. Status changes are
 * re-raised with the same event args, while notifications are first copied into a new data object.
 * 24-hour queries are forwarded to the service-management call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Rpc.Subscription;
using Foundation.Vpn.BandwidthLimit;
using Vpn.Client.Rpc;

namespace Vpn.Client.Sdk;

internal sealed class BandwidthLimitServiceRelay : IBandwidthEvents, IBandwidth24HoursService
{
    private readonly IServiceManagement _serviceManagement;

    public BandwidthLimitServiceRelay([NotNull] IServiceManagement serviceManagement)
    {
        Check.NotNull(serviceManagement, nameof(serviceManagement));

        _serviceManagement = serviceManagement;

        // Handlers are attached once here and Dispose detaches exactly these two, so any handler
        // added here needs a matching removal there.
        _serviceManagement.BandwidthStatusChanged += HandleBandwidthStatusChanged;
        _serviceManagement.BandwidthNotification += HandleBandwidthNotification;
    }

    public event ValueEventHandler<BandwidthNotificationData> BandwidthNotification;

    public event ValueEventHandler<BandwidthStatus> BandwidthStatusChanged;

    event ValueEventHandler<BandwidthStatus> IBandwidth24HoursService.BandwidthStatusChanged
    {
        add { throw new NotImplementedException(); }
        remove { throw new NotImplementedException(); }
    }

    public bool IsEnabled => throw new NotImplementedException();

    public async Task<BandwidthStatus> QueryBandwidthFor24Hours(CancellationToken token)
    {
        return await _serviceManagement.QueryBandwidthFor24HoursAsync().ConfigureAwait(false);
    }

    public Task<BandwidthStatus> SubmitBandwidthLimitReached(CancellationToken token)
    {
        throw new NotImplementedException();
    }

    public void Dispose()
    {
        _serviceManagement.BandwidthStatusChanged -= HandleBandwidthStatusChanged;
        _serviceManagement.BandwidthNotification -= HandleBandwidthNotification;
    }

    private void HandleBandwidthStatusChanged(object sender, ValueEventArgs<BandwidthStatus> e)
    {
        BandwidthStatusChanged?.Invoke(this, e);
    }

    private void HandleBandwidthNotification(object sender, ValueEventArgs<Common.Rpc.BandwidthNotificationData> e)
    {
        // The incoming notification is the Rpc type with the same fields, and each field is copied
        // across. Subscribers therefore receive the BandwidthNotificationData of this namespace
        // rather than the RPC one.
        var notificationData = new BandwidthNotificationData
        {
            NotificationType = e.Value.NotificationType,
            Progress = e.Value.Progress,
            Traffic = e.Value.Traffic,
            Usage = e.Value.Usage,
            Limit = e.Value.Limit,
            IsLimitReached = e.Value.IsLimitReached,
            ResetTimeRemaining = e.Value.ResetTimeRemaining,
            NextPeriodStart = e.Value.NextPeriodStart
        };

        BandwidthNotification?.Invoke(this, new ValueEventArgs<BandwidthNotificationData>(notificationData));
    }
}
