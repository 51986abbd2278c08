/*
 * Extension method that returns true only for IKEv2 and SSTP; every other value, Auto included,
 * gives false.
 */
using Calmedor.ComLib;

namespace Calmedor.ComLib
{
    public static class VpnProtocolExtensions
    {
        public static bool IsRasProtocol(this VpnProtocol protocol)
        {
            return protocol == VpnProtocol.Ikev2 || protocol == VpnProtocol.Sstp;
        }
    }
}
