/*
 * Typed view of the experiments section: an optional speed test config URL and a Hydra RPC
 * experiment block that starts with its own defaults.
 */
#region

using System;
using System.Runtime.Serialization;

#endregion

namespace Foundation.ServiceDiscovery.Experiments
{
    [DataContract(Name = "experiments", Namespace = "urn:sd")]
    public class ExperimentsData
    {
        [DataMember(Name = "ookla-speedtest", IsRequired = false, EmitDefaultValue = false)]
        public Uri OoklaSpeedTestConfigUrl { get; internal set; }

        /// <summary>
        /// DataContractSerializer skips field initializers, so this hook puts back a default Hydra
        /// block when the payload omits it.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            HydraRpcExperiment = HydraRpcExperiment ?? new HydraRpcExperiment();
        }

        [DataMember(Name = "hydra-rpc-experiment", IsRequired = false, EmitDefaultValue = false)]
        public HydraRpcExperiment HydraRpcExperiment { get; internal set; } = new HydraRpcExperiment();
    }
}
