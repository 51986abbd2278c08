/*
 * Copies a dial entry's protocol, redial and authentication settings onto the wrapped RAS entry;
 * ApplyProtocolAndDevice runs last because its UpdateEntry call saves everything set before it.
 */
using DotRas;
using Calmedor.ComLib;

namespace RasVpnEntries {
    partial class RasEntryAdapter {
        internal void ApplyProfileSettings(EntryModel.DialEntry settings) {
            SetVpnStrategy(Entry, ToRasStrategy(GetVpnProtocol(settings)));
            SetReconnectIfDropped(GetOptions(Entry), false);
            SetRedialCount(Entry, GetRedialCount(settings));
            SetRedialPause(Entry, GetRedialPause(settings));
            ApplyAuthenticationSettings((OptionModel.DialOptions)GetConfiguration(settings));
            EnableSecureFileAndPrint();
            ApplyProtocolAndDevice();
        }
    }
}
