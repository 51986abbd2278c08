using System;
using System.IO;
using Calmedor.ComLib;
using Calmedor.VpnLib.Settings;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calmedor.VpnLib.Tests
{
    public class SettingsTests
    {
        private sealed class MemoryStore : IConfigurationStore
        {
            public string Json;

            public string Load() => Json;

            public void Save(string json) => Json = json;
        }

        private static string NewFolder() => Path.Combine(Path.GetTempPath(), "calmedor-appdata-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void Settings_and_backups_load_from_and_save_to_the_store()
        {
            var configuration = TestEnvironment.NewContext().Configuration;
            var store = new MemoryStore
            {
                Json = "{\"Settings\":{\"AutoConnect\":true,\"FirewallParams\":{\"Mode\":1,\"BlacklistedApps\":[\"a.exe\"]}}," +
                       "\"Backups\":{\"LanneTecBackup\":{\"RoutesToDelete\":[{\"eBMNH4ZjFT\":16777226,\"mYQNT0st5p\":255,\"P4VNpf6hHE\":7}]}}}"
            };
            configuration.ConfigurationStore = store;
            string folder = NewFolder();

            configuration.SetAppDataFolder(folder);
            Assert.True(configuration.GetServiceSettings().AutoConnect);
            Assert.Equal(SplitTunnelMode.Blacklisted, configuration.GetServiceSettings().FirewallParams.Mode);
            Assert.Equal(7, configuration.GetBackupState().LanneTecBackup.RoutesToDelete[0].P4VNpf6hHE);
            // The service's log is written into the folder from then on.
            Assert.NotEmpty(Directory.GetFiles(folder, "service-*.log"));

            configuration.SetSettings(new ServiceSettings { ReconnectIfConnectionDrops = true, ClientSettings = "client" });
            var saved = JObject.Parse(store.Json);
            Assert.True((bool)saved["Settings"]["ReconnectIfConnectionDrops"]);
            Assert.Null(saved["Settings"]["ClientSettings"]);
            Assert.Equal(16777226u, (uint)saved["Backups"]["LanneTecBackup"]["RoutesToDelete"][0]["eBMNH4ZjFT"]);

            // Unreadable settings give the defaults.
            var other = TestEnvironment.NewContext().Configuration;
            other.ConfigurationStore = new MemoryStore { Json = "{not json" };
            other.SetAppDataFolder(NewFolder());
            Assert.False(other.GetServiceSettings().AutoConnect);
            Assert.NotNull(other.GetBackupState().LanneTecBackup);
        }
    }
}
