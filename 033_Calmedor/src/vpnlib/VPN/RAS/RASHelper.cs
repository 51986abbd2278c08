/*
 * Maps between the library's VPNProtocol values and the DotRas strategy and device types used to
 * create and read phonebook entries. The mapping covers four protocols: IKEv2, L2TP, SSTP and
 * PPTP. Any other value throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ComLib;
using DotRas;
using vpnlib.Utils;

namespace vpnlib.VPN.RAS
{
    static class RASHelper
    {
        /// <summary>
        /// The iterator is lazy, so the OS checks run only when the result is enumerated. The order
        /// is IKEv2 and L2TP on Windows 7 or later, then SSTP on Vista or later, then PPTP on every
        /// system.
        /// </summary>
        public static IEnumerable<VPNProtocol> GetSupportedProtocols()
        {
            if (OSVersionHelper.IsWindows7OrGreater)
            {
                yield return VPNProtocol.IKEV2;
            }
            if (OSVersionHelper.IsWindows7OrGreater)
            {
                yield return VPNProtocol.L2TP;
            }
            if (OSVersionHelper.IsWindowsVistaOrGreater)
            {
                yield return VPNProtocol.SSTP;
            }
            yield return VPNProtocol.PPTP;
        }

        public static RasVpnStrategy GetStrategy(VPNProtocol protocol)
        {
            switch (protocol)
            {
                case VPNProtocol.IKEV2:
                    return RasVpnStrategy.IkeV2Only;
                case VPNProtocol.PPTP:
                    return RasVpnStrategy.PptpOnly;
                case VPNProtocol.L2TP:
                    return RasVpnStrategy.L2tpOnly;
                case VPNProtocol.SSTP:
                    return RasVpnStrategy.SstpOnly;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// This is the inverse of GetStrategy. Any strategy that allows more than one protocol,
        /// such as an automatic one, throws.
        /// </summary>
        public static VPNProtocol GetProtocol(RasVpnStrategy strategy)
        {
            switch (strategy)
            {
                case RasVpnStrategy.PptpOnly:
                    return VPNProtocol.PPTP;
                case RasVpnStrategy.L2tpOnly:
                    return VPNProtocol.L2TP;
                case RasVpnStrategy.SstpOnly:
                    return VPNProtocol.SSTP;
                case RasVpnStrategy.IkeV2Only:
                    return VPNProtocol.IKEV2;
            }
            throw new NotSupportedException();
        }

        public static RasDevice GetDevice(VPNProtocol protocol)
        {
            string name;
            // Each protocol maps to a bracketed tag, for example "(pptp)", which is matched
            // against the device names.
            switch (protocol)
            {
                case VPNProtocol.IKEV2:
                    name = "(IKEV2)".ToLower();
                    break;
                case VPNProtocol.PPTP:
                    name = "(PPTP)".ToLower();
                    break;
                case VPNProtocol.L2TP:
                    name = "(L2TP)".ToLower();
                    break;
                case VPNProtocol.SSTP:
                    name = "(SSTP)".ToLower();
                    break;
                default:
                    throw new NotSupportedException();
            }
            var devs = RasDevice.GetDevices();
            // Both sides are lower-cased, so the match ignores case. First throws
            // InvalidOperationException when no VPN device has the tag in its name.
            return RasDevice.GetDevices()
                .First(d => d.DeviceType == RasDeviceType.Vpn && d.Name.ToLower().Contains(name));
        }
    }
}
