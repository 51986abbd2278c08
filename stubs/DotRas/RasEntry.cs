// Stand-in for DotRas: a phonebook entry, read and written as a RASENTRY through rasapi32.
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace DotRas
{
    public class RasEntryOptions
    {
        public bool RemoteDefaultGateway { get; set; }
        public bool RequireMSEncryptedPassword { get; set; }
        public bool RequireChap { get; set; }
        public bool RequireMSChap { get; set; }
        public bool RequireMSChap2 { get; set; }
        public bool SecureFileAndPrint { get; set; }
        public bool SecureClientForMSNet { get; set; }
        public bool UsePreSharedKey { get; set; }
        public bool ReconnectIfDropped { get; set; }
        public bool RegisterIPWithDns { get; set; }
        public bool UseDnsSuffixForRegistration { get; set; }
        public bool DisableMobility { get; set; }
    }

    public class RasNetworkProtocols
    {
        public bool IPv6 { get; set; }
    }

    public partial class RasEntry
    {
        private NativeMethods.RASENTRY _native;

        public RasEntry(string name)
        {
            Name = name;
            Options = new RasEntryOptions();
            NetworkProtocols = new RasNetworkProtocols();
            _native.id = Guid.NewGuid();
        }

        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public IPAddress DnsAddress { get; set; }
        public IPAddress DnsAddressAlt { get; set; }
        public string DnsSuffix { get; set; }
        public RasVpnStrategy VpnStrategy { get; set; }
        public RasEntryType EntryType { get; set; }
        public RasDevice Device { get; set; }
        public int RedialCount { get; set; }
        public int RedialPause { get; set; }
        public RasEntryOptions Options { get; private set; }
        public RasNetworkProtocols NetworkProtocols { get; private set; }

        /// <summary>
        /// The phonebook the entry was added to or read from; null until then.
        /// </summary>
        internal RasPhoneBook Owner { get; set; }

        /// <summary>
        /// A VPN entry over PPP with IPv4 and IPv6, encryption required and the remote side as
        /// default gateway.
        /// </summary>
        public static RasEntry CreateVpnEntry(string name, string phoneNumber, RasVpnStrategy strategy, RasDevice device)
        {
            var entry = new RasEntry(name)
            {
                PhoneNumber = phoneNumber,
                VpnStrategy = strategy,
                Device = device,
                EntryType = RasEntryType.Vpn
            };
            entry._native.framingProtocol = 1;
            entry._native.encryptionType = 1;
            entry._native.networkProtocols = NativeMethods.RASNP_Ip;
            entry._native.options = NativeMethods.RASEO_RequireEncryptedPassword;
            entry.NetworkProtocols.IPv6 = true;
            entry.Options.RemoteDefaultGateway = true;
            return entry;
        }

        /// <summary>
        /// Writes the entry to its phonebook; false when it belongs to none.
        /// </summary>
        public bool Update()
        {
            if (Owner == null)
                return false;
            Owner.Write(this);
            return true;
        }

        public bool UpdateCredentials(RasPreSharedKey key, string value)
        {
            int option = key == RasPreSharedKey.Client ? NativeMethods.RASCM_PreSharedKey
                : key == RasPreSharedKey.Server ? NativeMethods.RASCM_ServerPreSharedKey
                : key == RasPreSharedKey.Ddm ? NativeMethods.RASCM_DDMPreSharedKey : 0;
            return SetCredentials(new NativeMethods.RASCREDENTIALS { options = option, password = value });
        }

        public bool UpdateCredentials(NetworkCredential credential)
        {
            return SetCredentials(new NativeMethods.RASCREDENTIALS
            {
                options = NativeMethods.RASCM_UserName | NativeMethods.RASCM_Password | NativeMethods.RASCM_Domain,
                userName = credential.UserName,
                password = credential.Password,
                domain = credential.Domain
            });
        }

        private bool SetCredentials(NativeMethods.RASCREDENTIALS credentials)
        {
            if (Owner == null)
                return false;
            credentials.size = Marshal.SizeOf(typeof(NativeMethods.RASCREDENTIALS));
            NativeMethods.Check(NativeMethods.RasSetCredentials(Owner.Path, Name, ref credentials, false));
            return true;
        }

        internal static RasEntry FromNative(string name, NativeMethods.RASENTRY native)
        {
            var entry = new RasEntry(name)
            {
                _native = native,
                PhoneNumber = native.phoneNumber,
                DnsAddress = ToAddress(native.dnsAddress),
                DnsAddressAlt = ToAddress(native.dnsAddressAlt),
                DnsSuffix = native.dnsSuffix,
                VpnStrategy = (RasVpnStrategy)native.vpnStrategy,
                EntryType = (RasEntryType)native.entryType,
                Device = new RasDevice(native.deviceName, native.deviceType),
                RedialCount = native.redialCount,
                RedialPause = native.redialPause
            };
            uint o = native.options, o2 = native.options2;
            var options = entry.Options;
            options.RemoteDefaultGateway = (o & NativeMethods.RASEO_RemoteDefaultGateway) != 0;
            options.RequireMSEncryptedPassword = (o & NativeMethods.RASEO_RequireMSEncryptedPassword) != 0;
            options.RequireChap = (o & NativeMethods.RASEO_RequireChap) != 0;
            options.RequireMSChap = (o & NativeMethods.RASEO_RequireMSChap) != 0;
            options.RequireMSChap2 = (o & NativeMethods.RASEO_RequireMSChap2) != 0;
            options.SecureFileAndPrint = (o2 & NativeMethods.RASEO2_SecureFileAndPrint) != 0;
            options.SecureClientForMSNet = (o2 & NativeMethods.RASEO2_SecureClientForMSNet) != 0;
            options.UsePreSharedKey = (o2 & NativeMethods.RASEO2_UsePreSharedKey) != 0;
            options.ReconnectIfDropped = (o2 & NativeMethods.RASEO2_ReconnectIfDropped) != 0;
            options.RegisterIPWithDns = (o2 & NativeMethods.RASEO2_RegisterIpWithDns) != 0;
            options.UseDnsSuffixForRegistration = (o2 & NativeMethods.RASEO2_UseDnsSuffixForRegistration) != 0;
            options.DisableMobility = (o2 & NativeMethods.RASEO2_DisableMobility) != 0;
            entry.NetworkProtocols.IPv6 = (native.networkProtocols & NativeMethods.RASNP_Ipv6) != 0;
            return entry;
        }

        /// <summary>
        /// The RASENTRY for this entry; fields this class does not expose keep the values read.
        /// </summary>
        internal NativeMethods.RASENTRY ToNative()
        {
            var n = _native;
            n.size = Marshal.SizeOf(typeof(NativeMethods.RASENTRY));
            n.phoneNumber = PhoneNumber;
            n.dnsAddress = ToNative(DnsAddress);
            n.dnsAddressAlt = ToNative(DnsAddressAlt);
            n.dnsSuffix = DnsSuffix;
            n.vpnStrategy = (int)VpnStrategy;
            n.entryType = (int)EntryType;
            n.deviceName = Device != null ? Device.Name : null;
            n.deviceType = Device != null ? Device.DeviceType : null;
            n.redialCount = RedialCount;
            n.redialPause = RedialPause;
            n.options = Set(n.options, NativeMethods.RASEO_RemoteDefaultGateway, Options.RemoteDefaultGateway);
            n.options = Set(n.options, NativeMethods.RASEO_RequireMSEncryptedPassword, Options.RequireMSEncryptedPassword);
            n.options = Set(n.options, NativeMethods.RASEO_RequireChap, Options.RequireChap);
            n.options = Set(n.options, NativeMethods.RASEO_RequireMSChap, Options.RequireMSChap);
            n.options = Set(n.options, NativeMethods.RASEO_RequireMSChap2, Options.RequireMSChap2);
            n.options2 = Set(n.options2, NativeMethods.RASEO2_SecureFileAndPrint, Options.SecureFileAndPrint);
            n.options2 = Set(n.options2, NativeMethods.RASEO2_SecureClientForMSNet, Options.SecureClientForMSNet);
            n.options2 = Set(n.options2, NativeMethods.RASEO2_UsePreSharedKey, Options.UsePreSharedKey);
            n.options2 = Set(n.options2, NativeMethods.RASEO2_ReconnectIfDropped, Options.ReconnectIfDropped);
            n.options2 = Set(n.options2, NativeMethods.RASEO2_RegisterIpWithDns, Options.RegisterIPWithDns);
            n.options2 = Set(n.options2, NativeMethods.RASEO2_UseDnsSuffixForRegistration, Options.UseDnsSuffixForRegistration);
            n.options2 = Set(n.options2, NativeMethods.RASEO2_DisableMobility, Options.DisableMobility);
            n.networkProtocols = NetworkProtocols.IPv6 ? n.networkProtocols | NativeMethods.RASNP_Ipv6 : n.networkProtocols & ~NativeMethods.RASNP_Ipv6;
            return n;
        }

        private static uint Set(uint flags, uint bit, bool on)
        {
            return on ? flags | bit : flags & ~bit;
        }

        private static IPAddress ToAddress(NativeMethods.RASIPADDR address)
        {
            return address.addr == null ? IPAddress.Any : new IPAddress(address.addr);
        }

        private static NativeMethods.RASIPADDR ToNative(IPAddress address)
        {
            return new NativeMethods.RASIPADDR { addr = (address ?? IPAddress.Any).GetAddressBytes() };
        }
    }
}
