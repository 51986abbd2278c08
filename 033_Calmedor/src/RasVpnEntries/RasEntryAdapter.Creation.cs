using Calmedor.ComLib;
using Calmedor.VpnLib.Vpn.Ras;

namespace RasVpnEntries {
    partial class RasEntryAdapter {
        /// <summary>
        /// A new VPN entry for the protocol on its RAS device; the entry is handed out so it can be
        /// added to a phonebook.
        /// </summary>
        internal RasEntryAdapter(string name, string phoneNumber, VpnProtocol protocol, out DotRas.RasEntry rasEntry)
            : this((DotRas.RasEntry)CreateEntry(name, phoneNumber, ToRasStrategy(protocol), RasHelper.FindDevice(protocol))) {
            rasEntry = Entry;
        }
    }
}
