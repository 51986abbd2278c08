using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Rpc.Subscription;

namespace Foundation.Vpn.BandwidthLimit
{
    /// <summary>
    /// The traffic of the last 24 hours as the backend counts it.
    /// </summary>
    public interface IBandwidth24HoursService
    {
        event ValueEventHandler<BandwidthStatus> BandwidthStatusChanged;

        bool IsEnabled { get; }

        Task<BandwidthStatus> QueryBandwidthFor24Hours(CancellationToken token = default);

        Task<BandwidthStatus> SubmitBandwidthLimitReached(CancellationToken token);
    }
}
