/*
 * One entry of the VPN protocol list, identified only by its required name.
 */
using System.Runtime.Serialization;

namespace Foundation.ServiceDiscovery.VpnProtocols
{
    [DataContract]
    public sealed class VpnProtocolConfiguration
    {
        [DataMember(Name = "name", IsRequired = true)]
        public string Name { get; internal set; }
    }
}
