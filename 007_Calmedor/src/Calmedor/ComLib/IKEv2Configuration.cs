/*
 * Data contract with IKEv2 settings: a stealth mode switch and the ports used for the IKE and
 * IPsec security associations.
 */
namespace Calmedor.ComLib;

using System.Runtime.Serialization;

[DataContract]
public class IKEv2Configuration
{
    [DataMember] public bool DisableStealthMode { get; set; }
    [DataMember] public int IKE_SA_Port { get; set; }
    [DataMember] public int IPSec_SA_Port { get; set; }
}
