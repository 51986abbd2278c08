using System;
using System.Runtime.Serialization;

namespace Foundation.Vpn.BandwidthLimit
{
    /// <summary>
    /// One bandwidth notification: its kind, the usage in percent of the limit (e.g. 50, 80), the
    /// bytes of traffic and of the limit, and when the period resets.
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

        public override string ToString() => $"{NotificationType}: {Usage}% ({Traffic}/{Limit}), reset in {ResetTimeRemaining}";
    }

    public enum BandwidthNotificationType
    {
        /// <summary>
        /// Usage passed a threshold; Usage says which.
        /// </summary>
        BandwidthThreshold,

        /// <summary>
        /// The limit is reached.
        /// </summary>
        BandwidthLimit,

        /// <summary>
        /// The period reset and the throttling ended.
        /// </summary>
        ThrottlingReset,

        ShowNotificationUnlimited,

        Show100Notification,
    }
}
