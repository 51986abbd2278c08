/*
 * Bundles the settings for one connection entry as a serializable data contract: credentials,
 * gateway use, redial behaviour, DNS, mobility, server and protocol.
 */
using System.Runtime.Serialization;

namespace ComLib
{
    [DataContract]
    public class EntryOption
    {
        public EntryOption()
        {
            // The remote default gateway is on unless a caller turns it off. The redial counts
            // stay at zero and the reference members stay null until they are set.
            this.UseRemoteDefaultGateway = true;
        }

        [DataMember]
        public CredentialOptions LoginCredentials { get; set; }
        [DataMember]
        public bool UseRemoteDefaultGateway { get; set; }
        [DataMember]
        public int RedialCount { get; set; }
        [DataMember]
        public int RedialPause { get; set; }
        [DataMember]
        public DNSOptions DNS { get; set; }
        [DataMember]
        public bool DisableMobility { get; set; }
        [DataMember]
        public string Server { get; set; }
        [DataMember]
        public VPNProtocol Protocol { get; set; }
    }
}
