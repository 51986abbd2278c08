using System.Net;
using Calmedor.ComLib;

namespace SoftEtherSetup
{
    /// <summary>
    /// What a SoftEther tunnel is set up with.
    /// </summary>
    internal class VpnSettings
    {
        public SoftEtherVpnConfiguration SoftEtherConfiguration { get; set; }

        public string ServerAddress { get; set; }

        public NetworkCredential Credentials { get; set; }

        public IPAddress[] DnsAddresses { get; set; }

        public IPAddress[] DnsAddressesV6 { get; set; }

        public SplitTunnelMode SplitTunnelMode { get; set; }
    }
}
