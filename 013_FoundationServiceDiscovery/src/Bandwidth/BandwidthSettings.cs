/*
 * Holds the bandwidth section's enable flag, threshold and timeout as a data contract, keeping the
 * timeout as a TimeSpan in code and as a millisecond count on the wire.
 */
#region

using System;
using System.Runtime.Serialization;

#endregion

namespace Foundation.ServiceDiscovery.Bandwidth
{
    [DataContract(Name = "bw-info", Namespace = "urn:sd")]
    public sealed class BandwidthSettings
    {
        [DataMember(Name = "enable", IsRequired = true)]
        public bool IsEnabled { get; internal set; } = true;

        [DataMember(Name = "threshold", IsRequired = true)]
        public int Threshold { get; internal set; }

        [IgnoreDataMember]
        public TimeSpan Timeout { get; private set; }

        [DataMember(Name = "timeout", IsRequired = true)]
        internal long TimeoutInternal
        {
            // The cast truncates fractional milliseconds, so a 1500.7 ms timeout serializes as
            // 1500.
            get { return (long)Timeout.TotalMilliseconds; }
            set { Timeout = TimeSpan.FromMilliseconds(value); }
        }
    }
}
