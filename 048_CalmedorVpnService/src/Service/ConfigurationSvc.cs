using System;
using System.IO;
using System.ServiceModel;
using Calmedor.ComLib;
using Calmedor.Common;
using Calmedor.Common.Logging;
using Calmedor.VpnLib;

namespace Calmedor.VpnService.Service
{
    /// <summary>
    /// The client's settings go into the hub's Configuration; they are kept in the app-data folder.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class ConfigurationSvc : IConfiguration
    {
        public string GetMachineId()
        {
            return MachineId.Generate(string.Empty);
        }

        /// <summary>
        /// The service's log and settings go to the folder. The log is the caller's, so the
        /// service's own threads log there too.
        /// </summary>
        public void SetAppDataFolder(string path)
        {
            var configuration = Program.Context.Configuration;
            LoggerWorkers.DefaultKey = SafeRunner.Catch(() => ServiceSecurityContext.Current?.WindowsIdentity?.Name, (string)null);
            configuration.ConfigurationStore = new SettingsFile(Path.Combine(path, SettingsFile.Name));
            configuration.SetAppDataFolder(path);
        }

        public void SetTrafficMonitorParams(TrafficMonitorParams trafficMonitorParams)
        {
            Program.Context.Configuration.TrafficMonitorParams = trafficMonitorParams;
        }

        /// <summary>
        /// The engine has nothing that keeps or lets go of sleep while RAS is active.
        /// </summary>
        public void SetAllowSleepWhenRasManActive(bool allow)
        {
            throw new NotSupportedException("The service does not control sleep while RAS is active.");
        }

        public void SetServiceSettings(ServiceSettings config)
        {
            Program.Context.Configuration.SetSettings(config);
        }
    }
}
