using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ComLib;

namespace vpnlib.Network
{
    /// <summary>
    /// One IPv4 network interface: the extern adapter that carries the VPN, or the VPN's own.
    /// Values are read fresh from the system on every call.
    /// </summary>
    public class NetworkAdapter
    {
        private readonly NetworkInterface _interface;

        public NetworkAdapter(NetworkInterface networkInterface)
        {
            if (networkInterface == null)
                throw new ArgumentNullException("networkInterface");
            _interface = networkInterface;
        }

        /// <summary>
        /// The adapter of a RAS connection: Windows names it after the phonebook entry, and the
        /// device name is tried when no interface has that name.
        /// </summary>
        public NetworkAdapter(string deviceName, string entryName)
            : this(NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == entryName) ??
                   NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Description == deviceName))
        {
        }

        public string ID
        {
            get { return _interface.Id; }
        }

        public string Name
        {
            get { return _interface.Name; }
        }

        /// <summary>
        /// The DNS servers the adapter had before vpnlib changed them; null when unknown.
        /// </summary>
        public IPAddress[] OrigDnsServer { get; set; }

        private NetworkInterface Current
        {
            get { return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Id == _interface.Id) ?? _interface; }
        }

        public uint GetInterfaceIndex()
        {
            return (uint)Current.GetIPProperties().GetIPv4Properties().Index;
        }

        public int GetMTU()
        {
            return Current.GetIPProperties().GetIPv4Properties().Mtu;
        }

        public void SetMTU(int mtu)
        {
            Netsh(string.Format("interface ipv4 set subinterface {0} mtu={1} store=active", GetInterfaceIndex(), mtu));
        }

        public IPAddress[] GetDNS()
        {
            return Current.GetIPProperties().DnsAddresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray();
        }

        /// <summary>
        /// Sets the given servers in order; null or empty gives the adapter back to DHCP.
        /// </summary>
        public void SetDNS(IPAddress[] dnsServers)
        {
            uint index = GetInterfaceIndex();
            var servers = (dnsServers ?? new IPAddress[0]).Where(a => a != null).ToArray();
            if (servers.Length == 0)
            {
                Netsh(string.Format("interface ipv4 set dnsservers name={0} source=dhcp", index));
                return;
            }
            Netsh(string.Format("interface ipv4 set dnsservers name={0} source=static address={1} register=none validate=no", index, servers[0]));
            for (int i = 1; i < servers.Length; i++)
                Netsh(string.Format("interface ipv4 add dnsservers name={0} address={1} index={2} validate=no", index, servers[i], i + 1));
        }

        public void ClearARPCache()
        {
            int result = NativeMethods.FlushIpNetTable((int)GetInterfaceIndex());
            if (result != 0)
                throw new Win32Exception(result);
        }

        /// <summary>
        /// Bytes received and sent through the adapter since it came up.
        /// </summary>
        public void GetTraffic(out ulong received, out ulong sent)
        {
            IPv4InterfaceStatistics statistics = Current.GetIPv4Statistics();
            received = (ulong)statistics.BytesReceived;
            sent = (ulong)statistics.BytesSent;
        }

        private static void Netsh(string arguments)
        {
            var info = new ProcessStartInfo("netsh.exe", arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false
            };
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    GlobalLog.LogMessage("netsh " + arguments + " exited with " + process.ExitCode, LogLevel.Warning);
            }
        }
    }
}
