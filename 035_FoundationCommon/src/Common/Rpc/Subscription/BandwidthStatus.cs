using System;
using System.Runtime.Serialization;

namespace Foundation.Common.Rpc.Subscription
{
    /// <summary>
    /// The traffic of the current bandwidth period: bytes consumed of the limit, and the time left
    /// until the period resets.
    /// </summary>
    [DataContract]
    public sealed class BandwidthStatus
    {
        [DataMember]
        public long Consumed { get; set; }

        [DataMember]
        public long Limit { get; set; }

        [DataMember]
        public bool IsLimitReached { get; set; }

        [DataMember]
        public TimeSpan ResetTimeRemaining { get; set; }

        public override string ToString() => $"{Consumed}/{Limit}{(IsLimitReached ? " (limit reached)" : string.Empty)}, reset in {ResetTimeRemaining}";
    }
}
