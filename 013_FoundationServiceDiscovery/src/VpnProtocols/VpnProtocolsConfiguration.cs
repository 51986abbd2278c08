/*
 * Models the "vpn_protocols" section as a list of protocol names, with a two-entry default used
 * when discovery fails.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.VpnProtocols
{
    [PublicAPI]
    [DataContract(Name = "vpn_protocols", Namespace = "urn:sd")]
    public sealed class VpnProtocolsConfiguration
    {
        /// <summary>
        /// The shared fallback, listing HYDRA and IPSEC in that order.
        /// </summary>
        public static readonly VpnProtocolsConfiguration Default = new VpnProtocolsConfiguration
        {
            Protocols = new[]
            {
                new VpnProtocolConfiguration {Name = "HYDRA"},
                new VpnProtocolConfiguration {Name = "IPSEC"}
            }
        };

        /// <summary>
        /// Optional in the payload; instances created with new start with an empty list.
        /// </summary>
        [DataMember(Name = "protocol_list", IsRequired = false)]
        public ICollection<VpnProtocolConfiguration> Protocols { get; internal set; } = new VpnProtocolConfiguration[0];
    }
}
