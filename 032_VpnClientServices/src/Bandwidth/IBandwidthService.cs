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
        /// Ordered by usage threshold, from the free limit up to 100%, then Unlimited.
        /// </summary>
        Limited,
        Reached50Limit,
        Reached80Limit,
        Reached100Limit,
        Unlimited,

        /// <summary>
        /// The states of a time-limited allowance, which the home screen also answers: no state
        /// known yet, the time limit near, its last warning, and the time used up.
        /// </summary>
        Unknown,
        TimeLimitApproaching,
        TimeLimitWarning,
        TimeExceeded,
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
