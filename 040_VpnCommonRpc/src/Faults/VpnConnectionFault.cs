using System.Runtime.Serialization;

namespace Vpn.Common.Rpc.Faults
{
    /// <summary>
    /// The fault detail the service sends when a connection attempt fails.
    /// </summary>
    [DataContract]
    public sealed class VpnConnectionFault
    {
        [DataMember]
        public ConnectionFailedState FaultType { get; set; }
    }
}
