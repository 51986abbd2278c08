using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using BraroTor.Common;
using ComLib;
using vpnlib.VPN;

namespace vpnsvc.Service
{
    /// <summary>
    /// The client's settings go into vpnlib's service-wide Configuration.
    /// </summary>
    public class ConfigurationSvc : IConfiguration
    {
        private const int CSIDL_APPDATA = 0x001a;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, StringBuilder pszPath);

        /// <summary>
        /// Points the service at the logged-on user's folder (roaming app data, then the service
        /// name) until a client sets its own. The token is only read here.
        /// </summary>
        internal static void InitAppDataFolder(IntPtr userToken)
        {
            var path = new StringBuilder(260);
            int result = SHGetFolderPath(IntPtr.Zero, CSIDL_APPDATA, userToken, 0, path);
            if (result != 0)
                Marshal.ThrowExceptionForHR(result);

            string folder = Path.Combine(path.ToString(), CommonNinjectBindings.ProviderServiceInfo.ServiceName);
            Directory.CreateDirectory(folder);
            vpnlib.Configuration.AppDataFolder = folder;
        }

        public void SetAppDataFolder(string path)
        {
            if (string.IsNullOrEmpty(path) || !Path.IsPathRooted(path))
                throw new FaultException<ArgumentFault>(new ArgumentFault("path"), "An absolute path is needed");
            vpnlib.Configuration.AppDataFolder = path;
        }

        public void BindVPN(bool block)
        {
            vpnlib.Configuration.BindVPN = block;
        }

        public void KillSwitch(bool block)
        {
            vpnlib.Configuration.KillSwitch = block;
        }

        public void AvoidDNSLeak(bool avoid)
        {
            vpnlib.Configuration.AvoidDNSLeak = avoid;
        }

        public void MonitorTraffic(bool monitor)
        {
            vpnlib.Configuration.MonitorTraffic = monitor;
        }

        public VPNProtocol[] GetSupportedProtocols()
        {
            return Connection.GetSupportedProtocols();
        }

        public string GetVersion()
        {
            return typeof(ConfigurationSvc).Assembly.GetName().Version.ToString();
        }

        public void SetMonitorOffset(TrafficInfo info)
        {
            if (info == null)
                throw new FaultException<ArgumentFault>(new ArgumentFault("info"), "No traffic given");
            vpnlib.Configuration.MonitorOffset = info;
        }

        public void SetTrafficMonitorEventInterval(int seconds)
        {
            vpnlib.Configuration.TrafficMonitorEventInterval = seconds;
        }

        public void ReconnectIfConnectionDrops(bool reconnectIfConnectionDrops)
        {
            vpnlib.Configuration.ReconnectIfConnectionDrops = reconnectIfConnectionDrops;
        }

        public void VPNAdapaterMTU(int? mtu)
        {
            vpnlib.Configuration.VPNAdapaterMTU = mtu;
        }

        /// <summary>
        /// Runs a file from the app-data folder with the service's rights and does not wait for it.
        /// </summary>
        public void ExecuteFromAppData(string filename, string arguments)
        {
            using (Process.Start(Path.Combine(vpnlib.Configuration.AppDataFolder, filename), arguments))
            {
            }
        }
    }
}
