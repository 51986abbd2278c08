using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Rpc;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Bandwidth
{
    /// <summary>
    /// Provides daily consumption, limit and traffic statistics; values are in bytes.
    /// </summary>
    public interface IDailyBandwidthService
    {
        /// <summary>
        /// Carries the statistics pushed by the VPN service management layer.
        /// </summary>
        event ValueEventHandler<UserTrafficStatistics[]> TrafficStatisticsChanged;

        [UsedImplicitly]
        event ValueEventHandler<long> ConsumedChanged;

        [UsedImplicitly]
        event ValueEventHandler<long> TrafficLimitChanged;

        /// <summary>
        /// Gets the bandwidth in bytes, consumed for the last 24 hours.
        /// </summary>
        long Consumed { get; }

        /// <summary>
        /// Gets the bandwidth limit, consumed for the last 24 hours
        /// </summary>
        long TrafficLimit { get; }

        /// <summary>
        /// Gets the daily traffic statistics from VPN services.
        /// </summary>
        [UsedImplicitly]
        [NotNull]
        [ItemNotNull]
        UserTrafficStatistics[] GetTrafficStatistics();
    }
}
