/*
 * WCF data contract for credential settings: a pre-shared key and its kind, plus flags naming
 * which password authentication schemes are required.
 */
using System;
using System.Runtime.Serialization;

namespace ComLib
{
    public enum PreSharedKeyType
    {
        None,
        Client,
        Server,
        DDM
    }

    [DataContract]
    public class CredentialOptions
    {

        [DataMember]
        public PreSharedKeyType PreSharedKeyType { get; set; }
        [DataMember]
        public String PreSharedKey { get; set; }
        [DataMember]
        public bool RequireMSEncryptedPasswd { get; set; }
        [DataMember]
        public bool RequireChap { get; set; }
        [DataMember]
        public bool RequireMSChap { get; set; }
        [DataMember]
        public bool RequireMSChap2 { get; set; }

        public CredentialOptions()
        {
            // None is already the enum's zero value, so this only restates the default.
            PreSharedKeyType = PreSharedKeyType.None;
        }

    }
}
