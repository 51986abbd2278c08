/*
 * Marks the RAS entry as a PPP-framed VPN entry, fills in a device when none is named, and saves
 * it.
 */
using DotRas;
using Calmedor.VpnLib.Vpn.Ras;

namespace RasVpnEntries {
    internal partial class RasEntryAdapter
    {
        public void EnableSecureFileAndPrint() {
            SetIPv6Enabled(GetNetworkProtocols(Entry), true);
            SetSecureClientForMSNet(GetOptions(Entry), true);
            Entry.Options.SecureFileAndPrint = true;
        }

        public void ApplyProtocolAndDevice() {
            Entry.EntryType = DotRas.RasEntryType.Vpn;

            var device = Entry.Device;
            // A null device or an empty device name counts as missing; FindDevice then picks one
            // matching the current VpnStrategy.
            if (string.IsNullOrEmpty((string)(device != null ? GetDeviceName(device) : null))) {
                SetDevice(Entry, Calmedor.VpnLib.Vpn.Ras.RasHelper.FindDevice(VpnProtocol));
            }

            SetFramingProtocol(Entry, DotRas.RasFramingProtocol.Ppp);
            UpdateEntry(Entry);
        }
    }
}
