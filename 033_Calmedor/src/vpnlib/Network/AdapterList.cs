using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using ComLib;
using vpnlib.Utils;

namespace vpnlib.Network
{
    /// <summary>
    /// The adapters of the current connection, and DNS leak avoidance: while the VPN is up the
    /// extern adapter asks the VPN's DNS servers. Its own servers are kept in savedDNS.txt so they
    /// can be put back after a crash.
    /// </summary>
    public static class AdapterList
    {
        private static readonly object _sync = new object();
        private static NetworkAdapter _dnsAdapter;
        private static IPAddress[] _savedDns;

        /// <summary>
        /// The adapter that carries the VPN to its server.
        /// </summary>
        public static NetworkAdapter ExternAdapter { get; set; }

        /// <summary>
        /// The adapter of the VPN connection itself; null while not connected.
        /// </summary>
        public static NetworkAdapter VPNAdapter { get; set; }

        /// <summary>
        /// Does nothing unless Configuration.AvoidDNSLeak is on, both adapters are known and the
        /// VPN adapter has DNS servers.
        /// </summary>
        public static void StartDNSLeakAvoidance()
        {
            lock (_sync)
            {
                NetworkAdapter externAdapter = ExternAdapter, vpnAdapter = VPNAdapter;
                if (!Configuration.AvoidDNSLeak || externAdapter == null || vpnAdapter == null || _dnsAdapter != null)
                    return;
                IPAddress[] vpnDns = vpnAdapter.GetDNS();
                if (vpnDns.Length == 0)
                {
                    GlobalLog.LogMessage("DNS leak avoidance skipped: the VPN adapter has no DNS server", LogLevel.Warning);
                    return;
                }
                _savedDns = externAdapter.GetDNS();
                _dnsAdapter = externAdapter;
                if (Configuration.AppDataFolder != null)
                    File.WriteAllLines(GetSavedDnsPath(), new[] { externAdapter.ID, string.Join(",", _savedDns.Select(a => a.ToString())) });
                externAdapter.SetDNS(vpnDns);
                GlobalLog.LogMessage("DNS leak avoidance started on " + externAdapter.Name, LogLevel.Info);
            }
        }

        public static void StopDNSLeakAvoidance()
        {
            lock (_sync)
            {
                if (_dnsAdapter == null)
                    return;
                try
                {
                    _dnsAdapter.SetDNS(_savedDns);
                    if (Configuration.AppDataFolder != null)
                        IOTools.SafeDelete(GetSavedDnsPath());
                    GlobalLog.LogMessage("DNS leak avoidance stopped on " + _dnsAdapter.Name, LogLevel.Info);
                }
                finally
                {
                    _dnsAdapter = null;
                    _savedDns = null;
                }
            }
        }

        /// <summary>
        /// Puts back DNS servers that a previous run changed and could not restore.
        /// </summary>
        public static void RestoreSavedDNS()
        {
            lock (_sync)
            {
                if (Configuration.AppDataFolder == null || _dnsAdapter != null || !File.Exists(GetSavedDnsPath()))
                    return;
                string[] lines = File.ReadAllLines(GetSavedDnsPath());
                NetworkInterface nic = lines.Length < 2 ? null :
                    NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Id == lines[0]);
                if (nic != null)
                {
                    IPAddress[] servers = lines[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(IPAddress.Parse).ToArray();
                    new NetworkAdapter(nic).SetDNS(servers);
                    GlobalLog.LogMessage("Saved DNS servers restored on " + nic.Name, LogLevel.Info);
                }
                IOTools.SafeDelete(GetSavedDnsPath());
            }
        }

        private static string GetSavedDnsPath()
        {
            return Path.Combine(Configuration.AppDataFolder, "savedDNS.txt");
        }
    }
}
