/*
 * Writes the server address, gateway choice, DNS servers and authentication options onto the
 * wrapped RAS entry. None of these methods calls UpdateEntry, so changes stay in memory until
 * ApplyProtocolAndDevice or another UpdateEntry call saves the entry.
 */
using System.Net;
using DotRas;
using Calmedor.ComLib;
using Calmedor.Common;

namespace RasVpnEntries {
    partial class RasEntryAdapter {
        /// <summary>Update server</summary>
        public void SetPhoneNumber(string value) {
            AssignPhoneNumber(Entry, value);
        }

        /// <summary>Set a value that determines whether the default gateway is used on the remote (VPN) network</summary>
        public void SetUseRemoteGateway(bool value) {
            SetRemoteDefaultGateway(GetOptions(Entry), value);
        }

        public void SetDnsServers(IPAddress[] addresses, IPAddress[] addresses6) {
            // Reset to defaults again
            if (CollectionExtensions.IsEmptyOrWithNulls(addresses)) {
                SetDnsAddress(Entry, null);
                SetDnsAddressAlt(Entry, null);
            }
            else {
                SetDnsAddress(Entry, addresses[0]);
                SetDnsAddressAlt(Entry, addresses.Length >= 2 ? addresses[1] : null);
            }
            // The registration options are set the same way whatever addresses were given.
            SetRegisterIPWithDns(GetOptions(Entry), true);
            SetUseDnsSuffixForRegistration(GetOptions(Entry), false);

            if (CollectionExtensions.IsEmptyOrWithNulls(addresses6)) {
                SetIPv6DnsAddress(Entry, null);
                SetIPv6DnsAddressAlt(Entry, null);
            }
            else {
                SetIPv6DnsAddress(Entry, addresses6[0]);
                SetIPv6DnsAddressAlt(Entry, addresses6.Length >= 2 ? addresses6[1] : null);
            }
        }

        private void ApplyAuthenticationSettings(OptionModel.DialOptions settings) {
            Entry.Options.RequireChap = GetRequireChap(settings);
            SetRequireMSEncryptedPassword(GetOptions(Entry), GetRequireMSEncryptedPassword(settings));
            SetRequireMSChap(GetOptions(Entry), settings.RequireMSChap);
            SetRequireMSChap2(GetOptions(Entry), GetRequireMSChap2(settings));

            var auth = GetAuthenticationType(settings);
            // Any type other than None turns on the pre-shared key and stores the dial options'
            // password as the client key; for None the key options are left as they were.
            if (auth != AuthenticationType.None) {
                // Every type uses the Client key slot.
                var key = DotRas.RasPreSharedKey.Client;
                SetUsePreSharedKey(GetOptions(Entry), true);
                Entry.UpdateCredentials(key, (string)GetPassword(settings));
            }
        }
    }
}
