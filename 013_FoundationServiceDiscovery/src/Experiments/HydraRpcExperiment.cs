/*
 * Carries the Hydra RPC timeout, defaulting to 2000 ms and sent on the wire as whole milliseconds
 * in an int; 2000.9 ms serializes as 2000.
 */
#region

using System;
using System.Runtime.Serialization;

#endregion

namespace Foundation.ServiceDiscovery.Experiments
{
    [DataContract]
    public class HydraRpcExperiment
    {
        [DataMember(Name = "timeout", IsRequired = true)]
        internal int TimeoutInternal
        {
            get { return (int) Timeout.TotalMilliseconds; }
            set { Timeout = TimeSpan.FromMilliseconds(value); }
        }

        [IgnoreDataMember]
        public TimeSpan Timeout { get; private set; } = TimeSpan.FromMilliseconds(2000);
    }
}
