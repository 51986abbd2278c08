/*
 * Translates between the app's VpnProtocol values and DotRas types, finds the matching RAS VPN
 * device, builds phonebook paths and assembles dial entries for IKEv2 and SSTP. All members are
 * static, and RasBookDirectory is read once from configuration and prefixed to both phonebook
 * paths. The two mapping methods are inverses over the two protocols that GetProtocols yields, and
 * they throw for anything else. GetPhonebookPath returns an empty string and CreateRasEntry
 * returns null instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration;
using Calmedor.ComLib;
using DotRas;
using RasProfiles;

namespace Calmedor.VpnLib.Vpn.Ras
{
    public abstract class RasHelper
    {
        /// <summary>
        /// Evaluated once, when the type is first used, so later configuration changes are not
        /// picked up.
        /// </summary>
        internal static readonly string RasBookDirectory =
            GlobalConfig.Get(VpnPaths.CfgCertificatesPath);

        public static void PrepareRasBook(string username)
        {
            // The using block disposes the importer even if ImportProfiles throws.
            using (var importer = new RasProfileImporter(username))
            {
                importer.ImportProfiles();
            }
        }

        /// <summary>
        /// Converts VpnProtocol to RasVpnStrategy
        /// </summary>
        internal static RasVpnStrategy ToRasStrategy
            (VpnProtocol protocol)
        {
            switch (protocol)
            {
                case VpnProtocol.Ikev2:
                    return RasVpnStrategy.IkeV2Only;
                case VpnProtocol.Sstp:
                    return RasVpnStrategy.SstpOnly;
                default:
                    throw new NotSupportedException();
            }
        }

        internal static VpnProtocol
            ToProtocol(RasVpnStrategy strategy)
        {
            switch (strategy)
            {
                case RasVpnStrategy.IkeV2Only:
                    return VpnProtocol.Ikev2;
                case RasVpnStrategy.SstpOnly:
                    return VpnProtocol.Sstp;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Lazily yields Ikev2 then Sstp, the only protocols the mapping and lookup methods accept.
        /// </summary>
        internal static IEnumerable<VpnProtocol> GetProtocols()
        {
            yield return VpnProtocol.Ikev2;
            yield return VpnProtocol.Sstp;
        }

        internal static RasDevice FindDevice(VpnProtocol protocol)
        {
            string virtualizedDevice;
            switch (protocol)
            {
                case VpnProtocol.Ikev2:
                    virtualizedDevice = "ikev2";
                    break;
                case VpnProtocol.Sstp:
                    virtualizedDevice = "sstp";
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Matching is a case-insensitive substring test on the device name: a device named
            // "WAN Miniport (SSTP)" lowercases to contain "sstp". First takes the first match in
            // enumeration order and throws InvalidOperationException when no VPN device matches.
            return RasDevice.GetDevices().First(d =>
                d.DeviceType == RasDeviceType.Vpn
                && d.Name.ToLower().Contains(virtualizedDevice)
            );
        }

        internal static string GetPhonebookPath(VpnProtocol protocol)
        {
            switch (protocol)
            {
                case VpnProtocol.Sstp:
                    // Paths are joined by plain concatenation, so the configured directory must
                    // end with its own separator.
                    return RasBookDirectory + GlobalConfig.Get(VpnPaths.CfgPathVpnCertPub);
                case VpnProtocol.Ikev2:
                    return
                        RasBookDirectory +
                        GlobalConfig.Get(VpnPaths.CfgPathVpnCertPub);

                default:
                    // Unsupported protocols give an empty string rather than an exception.
                    return "";
            }
        }

        internal static EntryModel.DialEntry CreateRasEntry(VpnProtocol protocol)
        {
            var vpnEntry = new EntryModel.DialEntry();
            vpnEntry.SetOption(0);
            vpnEntry.SetRetries(0);
            vpnEntry.SetEntryName(GlobalConfig.Get(VpnPaths.CfgVpnServiceName));

            switch (protocol)
            {
                case VpnProtocol.Ikev2:
                    vpnEntry.SetProtocol(VpnProtocol.Ikev2);
                    vpnEntry.AddOption(new OptionModel.DialOptions());
                    break;
                case VpnProtocol.Sstp:
                    vpnEntry.SetProtocol(VpnProtocol.Sstp);
                    // SSTP gets explicitly configured options (CHAP off, MS-CHAP v2 on), while IKEv2
                    // takes the defaults.
                    var options = new OptionModel.DialOptions();
                    options.SetRequireChap(false);
                    options.SetRequireMSChap2(true);
                    vpnEntry.AddOption(options);
                    break;
                default:
                    // Unknown protocols yield null, so callers must check the result.
                    return null;
            }

            return vpnEntry;
        }
    }
}
