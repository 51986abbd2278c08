/*
 * Data contract carrying everything a connect request needs: protocol, server, credentials or
 * access token, IPv4 and IPv6 DNS servers, the preferred server IP version and a settings object
 * for each of the OpenVPN, SoftEther and IKEv2 protocols.
 */
namespace Calmedor.ComLib;

using System.Net;
using System.Runtime.Serialization;

[DataContract]
public class ConnectOptions
{
    /// <summary>
    /// A plain bool that defaults to false, so a request is a first connection unless the sender
    /// sets it.
    /// </summary>
    [DataMember] public bool Reconnection { get; set; }
    [DataMember] public VpnProtocol Protocol { get; set; }
    [DataMember] public string Server { get; set; }
    [DataMember] public string Username { get; set; }
    [DataMember] public string Password { get; set; }
    [DataMember] public string AccessToken { get; set; }

    [DataMember] public IPAddress[] DnsAddresses { get; set; }
    [DataMember] public IPAddress[] DnsAddressesV6 { get; set; }

    [DataMember] public OpenVpnConfiguration OpenVpnConfiguration { get; set; }
    [DataMember] public SoftEtherVpnConfiguration SoftEtherVpnConfiguration { get; set; }
    [DataMember] public IKEv2Configuration IKEv2Configuration { get; set; }
    [DataMember] public ServerIpVersionType ServerIpVersion { get; set; }
}
