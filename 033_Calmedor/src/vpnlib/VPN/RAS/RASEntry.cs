/*
 * Wraps one phonebook entry from the DotRas library and gives the rest of the library typed access
 * to its server, DNS, authentication and redial settings. The update methods first change fields
 * on the wrapped entry and then call Update to commit them. RASHelper converts between VPNProtocol
 * and the RAS VPN strategy and picks the matching device. The DnsAddresses pair is what
 * RASConnection reads after a dial to decide whether to apply DNS servers to the VPN adapter.
 */
using System;
using System.Net;
using ComLib;
using DotRas;
using vpnlib.Network;
using vpnlib.Utils;

namespace vpnlib.VPN.RAS
{
    public class RASEntry
    {
        /// <summary>
        /// Every accessor reads this entry on demand, so values change as soon as an update method
        /// has assigned them.
        /// </summary>
        private readonly RasEntry _entry;

        internal RASEntry(RasEntry entry)
        {
            _entry = entry;
        }

        /// <summary>
        /// Builds a new VPN entry whose strategy and device both come from the protocol, and also
        /// returns the raw entry through the out parameter.
        /// </summary>
        internal RASEntry(string entryName, string server, VPNProtocol protocol, out RasEntry entry)
        {
            _entry = RasEntry.CreateVpnEntry(entryName, server, RASHelper.GetStrategy(protocol),
                                             RASHelper.GetDevice(protocol));
            entry = _entry;
        }

        public IPAddress[] DnsAddresses 
        {
            // Always two slots, primary then alternate, and either may be null when no DNS server
            // is set.
            get { return new[] { _entry.DnsAddress, _entry.DnsAddressAlt }; }
        }

        public string EntryName { get { return _entry.Name; } }
        public string Server { get { return _entry.PhoneNumber; } }

        public VPNProtocol Protocol { get { return RASHelper.GetProtocol(_entry.VpnStrategy); } }
        
        public void UpdateServer(string server)
        {
            // The server address is stored in the entry's phone number field.
            _entry.PhoneNumber = server;
            _entry.Update();
        }

        public void UpdateDNS(DNSOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");
            // An empty server list clears both DNS slots, so the connection falls back to whatever
            // DNS the link provides.
            if (options.DNSServer.IsEmpty())
            {
                _entry.DnsAddress = null;
                _entry.DnsAddressAlt = null;
            }
            else
            {
                NetworkHelper.IPAddressValidator(options.DNSServer);

                // Only the first two addresses are used: with three servers the third is ignored,
                // and with one server the alternate is cleared to null.
                _entry.DnsAddress = options.DNSServer[0];
                _entry.DnsAddressAlt = options.DNSServer.Length >= 2 ? options.DNSServer[1] : null;
            }

            // These flags and the suffix are applied in both branches, whether or not servers were
            // given.
            _entry.Options.RegisterIPWithDns = options.RegisterIPWithDNS;
            _entry.Options.UseDnsSuffixForRegistration = options.UseDnsSuffixForRegistration;
            _entry.DnsSuffix = options.DNSSuffix;

            _entry.Update();
        }

        public void UpdateCredentials(CredentialOptions credentials)
        {
            _entry.Options.RequireChap = credentials.RequireChap;
            _entry.Options.RequireMSEncryptedPassword = credentials.RequireMSEncryptedPasswd;
            _entry.Options.RequireMSChap = credentials.RequireMSChap;
            _entry.Options.RequireMSChap2 = credentials.RequireMSChap2;


            // Client and Server keys are set as such; with None the key settings stay as they were.
            if (credentials.PreSharedKeyType != PreSharedKeyType.None)
            {
                // Any key type besides Client or Server leaves RasPreSharedKey.None.
                var  type = RasPreSharedKey.None;
                switch (credentials.PreSharedKeyType)
                {
                    case PreSharedKeyType.Client:
                        type = RasPreSharedKey.Client;
                        break;
                    case PreSharedKeyType.Server:
                        type = RasPreSharedKey.Server;
                        break;
                }

                _entry.Options.UsePreSharedKey = true;
                _entry.UpdateCredentials(type, credentials.PreSharedKey);
            }
            // The Require flags set above are committed here even when no pre-shared key is given.
            _entry.Update();
        }

        public void UpdateLoginCredentials(System.Net.NetworkCredential credentials)
        {
            // Stores the user name and password on the entry and then commits them.
            _entry.UpdateCredentials(credentials);
            _entry.Update();
        }

        /// <summary>
        /// DNSServer always holds two slots here, and the slots are null where no address is set.
        /// </summary>
        public EntryOption GetConfiguration()
        {
            // The result always reports PreSharedKeyType None, whatever key is stored on the
            // entry.
            var ret = new EntryOption
            {
                DNS =
                    new DNSOptions
                        {
                            DNSServer =
                                new[]
                                    {
                                        _entry.DnsAddress,
                                        _entry.DnsAddressAlt,
                                    },
                            DNSSuffix = _entry.DnsSuffix,
                            RegisterIPWithDNS = _entry.Options.RegisterIPWithDns,
                            UseDnsSuffixForRegistration = _entry.Options.UseDnsSuffixForRegistration
                        },
                LoginCredentials =
                    new CredentialOptions
                        {
                            PreSharedKeyType = PreSharedKeyType.None,
                            RequireChap = _entry.Options.RequireChap,
                            RequireMSChap = _entry.Options.RequireMSChap,
                            RequireMSChap2 = _entry.Options.RequireMSChap2,
                            RequireMSEncryptedPasswd = _entry.Options.RequireMSEncryptedPassword
                        },
                Protocol = RASHelper.GetProtocol(_entry.VpnStrategy),
                RedialCount = _entry.RedialCount,
                RedialPause = _entry.RedialPause,
                Server = _entry.PhoneNumber,
                UseRemoteDefaultGateway = _entry.Options.RemoteDefaultGateway,
            };
            return ret;
        }

        public void UpdateConfig(EntryOption options)
        {
            _entry.RedialCount = options.RedialCount;
            _entry.RedialPause = options.RedialPause;
            // The strategy must be set before the next line, because the Protocol property reads
            // it back to choose the device.
            _entry.VpnStrategy= RASHelper.GetStrategy(options.Protocol);
            _entry.Options.RemoteDefaultGateway = options.UseRemoteDefaultGateway;
            _entry.Device = RASHelper.GetDevice(Protocol);
            // Automatic redial on a dropped link is always turned off, whatever the options say.
            _entry.Options.ReconnectIfDropped = false;
            _entry.EntryType = RasEntryType.Vpn;
            _entry.Options.DisableMobility = options.DisableMobility;

            // Update is called only inside UpdateDNS and UpdateCredentials, so the settings
            // assigned above are committed through those calls.
            if (options.DNS != null)
                UpdateDNS(options.DNS);
            if (options.LoginCredentials != null)
                UpdateCredentials(options.LoginCredentials);
        }

        public void UpdateDisableMobility(bool disable)
        {
            _entry.Options.DisableMobility = disable;
        }

        /// <summary>
        /// Turns on the Microsoft network client and file-and-print options, disables IPv6 on the
        /// entry, and commits the change.
        /// </summary>
        internal static void SyncEntryToIPv6FilePrintMSNet(RasEntry entry)
        {
            entry.Options.SecureClientForMSNet = true;
            entry.Options.SecureFileAndPrint = true;
            entry.NetworkProtocols.IPv6 = false;
            entry.Update();
        }
    }
}
