using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Calmedor.ComLib;
using Calmedor.VpnLib;
using Newtonsoft.Json.Linq;
using nfapinet;
using Xunit;

namespace Calmedor.VpnService.Tests
{
    /// <summary>
    /// The configuration and log contracts: what the client sets goes into the hub and the
    /// app-data folder.
    /// </summary>
    public class ConfigurationTests : IClassFixture<LoopbackHosts>
    {
        private readonly LoopbackHosts hosts;

        public ConfigurationTests(LoopbackHosts hosts)
        {
            this.hosts = hosts;
        }

        [Fact]
        public void Settings_are_kept_in_the_app_data_folder_and_read_back_after_a_restart()
        {
            var config = hosts.Manager.Open<IConfiguration>();
            try
            {
                config.SetAppDataFolder(LoopbackHosts.AppData);
                config.SetServiceSettings(new ServiceSettings { BindVpn = true, VpnAdapterMtu = 1400 });
                config.SetTrafficMonitorParams(new TrafficMonitorParams { Interval = 500 });

                var saved = JObject.Parse(File.ReadAllText(Path.Combine(LoopbackHosts.AppData, "ServiceSettings.json")));
                Assert.Equal(1400, (int)saved["Settings"]["VpnAdapterMtu"]);
                Assert.Equal(500, Program.Context.Configuration.TrafficMonitorParams.Interval);
                Assert.NotEmpty(Directory.GetFiles(LoopbackHosts.AppData, "service-*.log"));

                // A new hub, as after a restart, reads them when the client sets the folder.
                NFAPI.nf_free();
                Program.Context = new ServiceContext();
                config.SetAppDataFolder(LoopbackHosts.AppData);
                Assert.True(Program.Context.Configuration.GetServiceSettings().BindVpn);
            }
            finally
            {
                LoopbackHosts.Drop(config);
            }
        }

        [Fact]
        public void Machine_id_is_read_through_wmi()
        {
            var config = hosts.Manager.Open<IConfiguration>();
            try
            {
                // Mono has no WMI.
                var detail = Assert.Throws<FaultException<ExceptionDetail>>(() => config.GetMachineId()).Detail;
                Assert.Equal(typeof(NotImplementedException).FullName, detail.Type);
                Assert.Contains("System.Management.ManagementClass", detail.StackTrace);
            }
            finally
            {
                LoopbackHosts.Drop(config);
            }
        }

        [Fact]
        public void Client_log_entries_go_into_the_service_log_and_back_to_the_client()
        {
            var config = hosts.Manager.Open<IConfiguration>();
            config.SetAppDataFolder(LoopbackHosts.AppData);
            LoopbackHosts.Drop(config);

            var callbacks = new Callbacks();
            var log = hosts.Manager.Open<ILog>(callbacks);
            try
            {
                Assert.True(log.Ping());
                log.LogMessage(new LogEntry { DateTime = DateTime.Now, Level = LogLevel.Info, LoggerName = "client", Message = "client says hello" });

                Assert.NotNull(callbacks.Next<LogEntry>(e => e.Message == "client says hello"));
                Assert.Contains("client says hello", string.Concat(Directory.GetFiles(LoopbackHosts.AppData, "service-*.log").Select(Read)));
            }
            finally
            {
                LoopbackHosts.Drop(log);
            }
        }

        /// <summary>
        /// The log file is still open for writing.
        /// </summary>
        private static string Read(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }
}
