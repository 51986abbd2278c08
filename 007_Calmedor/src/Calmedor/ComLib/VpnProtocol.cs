/*
 * Tunnel protocols with fixed numeric values; Auto is -1 and values 1 and 2 are unused.
 */
namespace Calmedor.ComLib;

public enum VpnProtocol
{
    Auto = -1,
    Ikev2 = 0,
    Sstp = 3,
    OpenVpn = 4,
    SoftEtherVpn = 5,
    Wireguard = 6
}
