/*
 * Data contract with SoftEther settings: an optional helper process id, connection count and
 * interval, half connection and UDP acceleration switches, and a management password and server
 * certificate.
 */
namespace Calmedor.ComLib;

using System.Runtime.Serialization;

[DataContract]
public class SoftEtherVpnConfiguration
{
    /// <summary>
    /// Nullable, so a request can carry no helper process.
    /// </summary>
    [DataMember] public int? UiHelperProcessId { get; set; }
    [DataMember] public uint MaxConnection { get; set; }
    [DataMember] public uint AdditionalConnectionInterval { get; set; }
    [DataMember] public bool HalfConnection { get; set; }
    [DataMember] public bool DisableUdpAcceleration { get; set; }
    [DataMember] public string ManagementPassword { get; set; }
    [DataMember] public string ServerCertificate { get; set; }
}
