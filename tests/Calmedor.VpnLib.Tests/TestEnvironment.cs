using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Calmedor.VpnLib;
using Newtonsoft.Json.Linq;
using nfapinet;
using Xunit;

// The NetFilter stand-in and the program settings are shared by the whole process, so the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calmedor.VpnLib.Tests
{
    /// <summary>
    /// The engine's settings in GlobalConfig.json beside the program, and a fresh service hub over
    /// the NetFilter stand-in.
    /// </summary>
    internal static class TestEnvironment
    {
        static TestEnvironment()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GlobalConfig.json");
            JObject settings = JObject.Parse(File.ReadAllText(path));
            settings["DnsAllowedDomains"] = new JArray(".allowed.test", "exact.test");
            settings["DriverInstallPath"] = "firewall-helper.exe";
            settings["IKEv2WinConfFile"] = "ikev2-conf.exe";
            settings["DivertProcessName"] = new JArray("192.0.2.9");
            settings["FirewallIpExceptions"] = new JArray("192.0.2.7");
            File.WriteAllText(path, settings.ToString());
        }

        /// <summary>
        /// A new hub; the stand-in driver is emptied first, so it holds what this hub hands it.
        /// </summary>
        public static ServiceContext NewContext()
        {
            NFAPI.nf_free();
            return new ServiceContext();
        }

        /// <summary>
        /// This machine's loopback interface, as the engine's adapter.
        /// </summary>
        internal static AdapterData.NetworkAdapter Loopback()
        {
            return new AdapterData.NetworkAdapter(NetworkInterface.GetAllNetworkInterfaces()
                .First(i => i.NetworkInterfaceType == NetworkInterfaceType.Loopback));
        }
    }
}
