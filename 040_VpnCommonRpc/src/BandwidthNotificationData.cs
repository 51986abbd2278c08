using System;
using System.Runtime.Serialization;
using Foundation.Vpn.BandwidthLimit;

namespace Vpn.Common.Rpc
{
    /// <summary>
    /// A bandwidth notification as it travels from the service: the same fields as
    /// Foundation.Vpn.BandwidthLimit.BandwidthNotificationData, which the client relays.
    /// </summary>
    [DataContract]
    public sealed class BandwidthNotificationData
    {
        [DataMember]
        public BandwidthNotificationType NotificationType { get; set; }

        [DataMember]
        public double Progress { get; set; }

        [DataMember]
        public long Traffic { get; set; }

        [DataMember]
        public int Usage { get; set; }

        [DataMember]
        public long Limit { get; set; }

        [DataMember]
        public bool IsLimitReached { get; set; }

        [DataMember]
        public TimeSpan ResetTimeRemaining { get; set; }

        [DataMember]
        public DateTimeOffset NextPeriodStart { get; set; }
    }
}
