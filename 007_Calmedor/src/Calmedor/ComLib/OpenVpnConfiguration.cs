/*
 * Data contract with OpenVPN settings (port choice, raw configuration text, transport protocol and
 * adapter type), plus two byte-backed enums whose Display names give their user-facing labels.
 */
namespace Calmedor.ComLib;

using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

[DataContract]
public class OpenVpnConfiguration
{
    [DataMember] public bool ChooseRandomPort { get; set; }
    /// <summary>
    /// A pair of ints for the port range; nothing here checks that both items are set or in order.
    /// </summary>
    [DataMember] public Tuple<int, int> PortRange { get; set; }
    [DataMember] public string Configuration { get; set; }
    [DataMember] public OpenVpnProtocol Protocol { get; set; }
    [DataMember] public OpenVpnAdapter Adapter { get; set; }
}

/// <summary>
/// Byte-backed, so Udp is 0 and Tcp is 1.
/// </summary>
public enum OpenVpnProtocol : byte
{
    [Display(Name = "UDP")]
    Udp = 0,
    [Display(Name = "TCP")]
    Tcp = 1
}

public enum OpenVpnAdapter : byte
{
    [Display(Name = "TAP-Windows")]
    Tap = 0,
    [Display(Name = "Wintun")]
    Tun = 1
}
