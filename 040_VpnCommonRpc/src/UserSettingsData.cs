using System.Runtime.Serialization;

namespace Vpn.Common.Rpc
{
    /// <summary>
    /// The user's VPN settings that the client hands to the service.
    /// </summary>
    [DataContract]
    public sealed class UserSettingsData
    {
        [DataMember]
        public string VpnProtocol { get; set; }

        [DataMember]
        public bool PreventIPLeaks { get; set; }

        [DataMember]
        public bool ReconnectAutomatically { get; set; }

        [DataMember]
        public bool TurnOnForOtherNetworks { get; set; }

        [DataMember]
        public bool TurnOnForSafeHotspots { get; set; }

        [DataMember]
        public bool TurnOnForUnsafeHotspots { get; set; }

        [DataMember]
        public bool ExcludeDomains { get; set; }

        [DataMember]
        public string[] ExcludeDomainsList { get; set; }
    }
}
