/*
 * Wraps a DotRas RasEntry and exposes small static accessors that each cast an untyped argument to
 * a RasEntry, RasEntryOptions, RasDevice, RasNetworkProtocols or dial model and read or write one
 * property. The other parts of the partial class call these helpers instead of typed members,
 * passing Entry or GetOptions(Entry) as the target. A wrongly typed argument fails with
 * InvalidCastException at the cast rather than at compile time. UpdateEntry is the only helper
 * that saves the entry.
 */
using System.Net;
using DotRas;

namespace RasVpnEntries {
    internal partial class RasEntryAdapter {
        /// <summary>
        /// Held as object; the constructor only accepts a RasEntry, so the cast in Entry always
        /// succeeds.
        /// </summary>
        private readonly object entry;

        internal RasEntryAdapter(DotRas.RasEntry entry) {
            this.entry = entry;
        }

        /// <summary>
        /// Each call returns the same wrapped instance, so setters through Entry and through the
        /// static helpers change one shared object.
        /// </summary>
        internal DotRas.RasEntry Entry => (DotRas.RasEntry)entry;

        /// <summary>
        /// Delegates to RasHelper; ApplyProfileSettings uses it to turn a dial entry's protocol
        /// into the RAS strategy.
        /// </summary>
        internal static DotRas.RasVpnStrategy ToRasStrategy(Calmedor.ComLib.VpnProtocol protocol) {
            return Calmedor.VpnLib.Vpn.Ras.RasHelper.ToRasStrategy(protocol);
        }

        /// <summary>
        /// Casts each argument to the type RasEntry.CreateVpnEntry expects and returns the new
        /// entry as object; a mistyped argument throws InvalidCastException.
        /// </summary>
        internal static object CreateEntry(object name, object phoneNumber, DotRas.RasVpnStrategy strategy, object device) {
            return DotRas.RasEntry.CreateVpnEntry((string)name, (string)phoneNumber, strategy, (DotRas.RasDevice)device);
        }

        /// <summary>
        /// The IPv4 and IPv6 DNS getters return the raw property as object; DnsServers and
        /// IPv6DnsServers compare against null and the wildcard address themselves.
        /// </summary>
        internal static object GetDnsAddress(object rasEntry) {
            return ((DotRas.RasEntry)rasEntry).DnsAddress;
        }

        internal static object GetDnsAddressAlt(object rasEntry) {
            return ((DotRas.RasEntry)rasEntry).DnsAddressAlt;
        }

        internal static object GetIPv6DnsAddress(object rasEntry) {
            return ((DotRas.RasEntry)rasEntry).IPv6DnsAddress;
        }

        internal static object GetIPv6DnsAddressAlt(object rasEntry) {
            return ((DotRas.RasEntry)rasEntry).IPv6DnsAddressAlt;
        }

        internal static object GetName(object rasEntry) {
            return ((DotRas.RasEntry)rasEntry).Name;
        }

        /// <summary>
        /// Reverse of ToRasStrategy, also delegated to RasHelper; the VpnProtocol property uses it.
        /// </summary>
        internal static Calmedor.ComLib.VpnProtocol ToVpnProtocol(DotRas.RasVpnStrategy strategy) {
            return Calmedor.VpnLib.Vpn.Ras.RasHelper.ToProtocol(strategy);
        }

        /// <summary>
        /// SetPhoneNumber routes here; the value is cast to string, so a non-string argument
        /// throws.
        /// </summary>
        internal static void AssignPhoneNumber(object rasEntry, object value) {
            ((DotRas.RasEntry)rasEntry).PhoneNumber = (string)value;
        }

        /// <summary>
        /// Callers pass this result straight to the option setters below, such as
        /// SetRemoteDefaultGateway and SetUsePreSharedKey.
        /// </summary>
        internal static object GetOptions(object rasEntry) {
            return ((DotRas.RasEntry)rasEntry).Options;
        }

        internal static void SetRemoteDefaultGateway(object options, bool value) {
            ((DotRas.RasEntryOptions)options).RemoteDefaultGateway = value;
        }

        /// <summary>
        /// The DNS setters accept null, which SetDnsServers passes to clear a slot; any other
        /// non-IPAddress value throws on the cast.
        /// </summary>
        internal static void SetDnsAddress(object rasEntry, object value) {
            ((DotRas.RasEntry)rasEntry).DnsAddress = (IPAddress)value;
        }

        internal static void SetDnsAddressAlt(object rasEntry, object value) {
            ((DotRas.RasEntry)rasEntry).DnsAddressAlt = (IPAddress)value;
        }

        internal static void SetIPv6DnsAddress(object rasEntry, object value) {
            ((DotRas.RasEntry)rasEntry).IPv6DnsAddress = (IPAddress)value;
        }

        internal static void SetIPv6DnsAddressAlt(object rasEntry, object value) {
            ((DotRas.RasEntry)rasEntry).IPv6DnsAddressAlt = (IPAddress)value;
        }

        internal static void SetRegisterIPWithDns(object options, bool value) {
            ((DotRas.RasEntryOptions)options).RegisterIPWithDns = value;
        }

        internal static void SetUseDnsSuffixForRegistration(object options, bool value) {
            ((DotRas.RasEntryOptions)options).UseDnsSuffixForRegistration = value;
        }

        /// <summary>
        /// The authentication getters read DialOptions, the object ApplyAuthenticationSettings
        /// casts from GetConfiguration's result.
        /// </summary>
        internal static bool GetRequireChap(object settings) {
            return ((OptionModel.DialOptions)settings).RequireChap;
        }

        internal static bool GetRequireMSEncryptedPassword(object settings) {
            return ((OptionModel.DialOptions)settings).RequireMSEncryptedPassword;
        }

        internal static void SetRequireMSEncryptedPassword(object options, bool value) {
            ((DotRas.RasEntryOptions)options).RequireMSEncryptedPassword = value;
        }

        internal static void SetRequireMSChap(object options, bool value) {
            ((DotRas.RasEntryOptions)options).RequireMSChap = value;
        }

        internal static bool GetRequireMSChap2(object settings) {
            return ((OptionModel.DialOptions)settings).RequireMSChap2;
        }

        internal static void SetRequireMSChap2(object options, bool value) {
            ((DotRas.RasEntryOptions)options).RequireMSChap2 = value;
        }

        /// <summary>
        /// ApplyAuthenticationSettings compares this with AuthenticationType.None to decide whether
        /// to set a pre-shared key.
        /// </summary>
        internal static AuthenticationType GetAuthenticationType(object settings) {
            return ((OptionModel.DialOptions)settings).AuthenticationType;
        }

        internal static void SetUsePreSharedKey(object options, bool value) {
            ((DotRas.RasEntryOptions)options).UsePreSharedKey = value;
        }

        /// <summary>
        /// Returned as object and cast to string by the caller before it is stored as the
        /// pre-shared key.
        /// </summary>
        internal static object GetPassword(object settings) {
            return ((OptionModel.DialOptions)settings).Password;
        }

        /// <summary>
        /// The redial getters read EntryModel.DialEntry, while the authentication getters read
        /// OptionModel.DialOptions; passing one where the other is expected throws.
        /// </summary>
        internal static int GetRedialCount(object settings) {
            return ((EntryModel.DialEntry)settings).RedialCount;
        }

        internal static void SetRedialCount(object rasEntry, int value) {
            ((DotRas.RasEntry)rasEntry).RedialCount = value;
        }

        internal static int GetRedialPause(object settings) {
            return ((EntryModel.DialEntry)settings).RedialPause;
        }

        internal static void SetRedialPause(object rasEntry, int value) {
            ((DotRas.RasEntry)rasEntry).RedialPause = value;
        }

        internal static Calmedor.ComLib.VpnProtocol GetVpnProtocol(object settings) {
            return ((EntryModel.DialEntry)settings).VpnProtocol;
        }

        internal static void SetVpnStrategy(object rasEntry, DotRas.RasVpnStrategy value) {
            ((DotRas.RasEntry)rasEntry).VpnStrategy = value;
        }

        internal static void SetReconnectIfDropped(object options, bool value) {
            ((DotRas.RasEntryOptions)options).ReconnectIfDropped = value;
        }

        /// <summary>
        /// Returns the dial entry's Options as object; ApplyProfileSettings casts it to
        /// OptionModel.DialOptions.
        /// </summary>
        internal static object GetConfiguration(object settings) {
            return ((EntryModel.DialEntry)settings).Options;
        }

        internal static void SetSecureClientForMSNet(object options, bool value) {
            ((DotRas.RasEntryOptions)options).SecureClientForMSNet = value;
        }

        internal static object GetNetworkProtocols(object rasEntry) {
            return ((DotRas.RasEntry)rasEntry).NetworkProtocols;
        }

        internal static void SetIPv6Enabled(object protocols, bool value) {
            ((DotRas.RasNetworkProtocols)protocols).IPv6 = value;
        }

        /// <summary>
        /// ApplyProtocolAndDevice calls this only on a non-null device, since reading Name on null
        /// throws.
        /// </summary>
        internal static object GetDeviceName(object device) {
            return ((DotRas.RasDevice)device).Name;
        }

        internal static void SetDevice(object rasEntry, object device) {
            ((DotRas.RasEntry)rasEntry).Device = (DotRas.RasDevice)device;
        }

        internal static void SetFramingProtocol(object rasEntry, DotRas.RasFramingProtocol value) {
            ((DotRas.RasEntry)rasEntry).FramingProtocol = value;
        }

        /// <summary>
        /// Saves the in-memory entry through DotRas RasEntry.Update and returns its bool result.
        /// </summary>
        internal static bool UpdateEntry(object rasEntry) {
            return ((DotRas.RasEntry)rasEntry).Update();
        }
    }
}
