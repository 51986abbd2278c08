using Foundation.Annotations;
using Foundation.Common;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Bandwidth
{
    /// <summary>
    /// Defines the current state of bandwidth
    /// </summary>
    public enum BandwidthLimitState
    {
        /// <summary>
        /// Ordered by usage threshold, from the free limit up to 100%, with Unlimited last.
        /// </summary>
        Limited,
        Reached50Limit,
        Reached80Limit,
        Reached100Limit,
        Unlimited,
    }

    /// <summary>
    /// Exposes the current allowance threshold state.
    /// </summary>
    public interface IBandwidthService
    {
        [NotNull]
        event ValueEventHandler<BandwidthLimitState> BandwidthLimitStateChanged;

        [UsedImplicitly]
        BandwidthLimitState BandwidthLimitState { get; }
    }
}
