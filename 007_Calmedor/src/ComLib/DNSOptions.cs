/*
 * WCF data contract for DNS settings passed to IPhonebook's UpdateDNS and UpdateAllDNS: server
 * addresses, a suffix and two registration flags.
 */
using System;
using System.Runtime.Serialization;
using System.Net;

namespace ComLib
{
    [DataContract]
    public class DNSOptions
    {
        [DataMember]
        public IPAddress[] DNSServer { get; set; }
        [DataMember]
        public String DNSSuffix { get; set; }
        [DataMember]
        public bool RegisterIPWithDNS { get; set; }
        [DataMember]
        public bool UseDnsSuffixForRegistration { get; set; }
    }
}
