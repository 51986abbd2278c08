/*
 * Implements IAnalyticsInfo with a tracking identifier set once in the constructor and exposed
 * read-only through TrackingId.
 */
using Vpn.Common.Sdk.Analytics;

namespace Velbelor.Client.Interface.Product
{
    internal sealed class AnalyticsInfo : IAnalyticsInfo
    {
        private readonly string trackingId;

        public AnalyticsInfo()
        {
            trackingId = "";
        }

        public string TrackingId
        {
            get { return trackingId; }
        }
    }
}
