using System;
using System.IO;
using Bia.Countries.Iso3166;
using JaldaLin.OnionFruit.Windows.Components.Network.Enums;
using JaldaLin.OnionFruit.Windows.Components.Storage;
using JaldaLin.OnionFruit.Windows.Configuration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JaldaLin.Tests
{
    public class UserSettingsTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "jaldalin-" + Guid.NewGuid().ToString("N"));
        private readonly string _previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public UserSettingsTests()
        {
            // Mono puts the local app data folder under XDG_DATA_HOME
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _home);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previous);
            if (Directory.Exists(_home))
            {
                Directory.Delete(_home, true);
            }
        }

        [Fact]
        public void SavedSettingsLoadBackFromTheUserConfigFolder()
        {
            var settings = SettingsStorage.Load();
            settings.ExitNodeConfig.Code = CountryCode.DE;
            settings.ExitNodeConfig.Strict = true;
            settings.Dns.Priority = DnsPriority.Ipv6First;
            settings.Functions.ReportCrashes = false;
            SettingsStorage.Save();

            Assert.Equal(Path.Combine(_home, "JaldaLin", "UseConfig", "onionfruit.json"), OnionFruitUserSettings.Location);
            var file = JObject.Parse(File.ReadAllText(OnionFruitUserSettings.Location));
            Assert.True((bool)file["tor_exit"]["strict"]);

            var loaded = SettingsStorage.Load();
            Assert.NotSame(settings, loaded);
            Assert.Equal(CountryCode.DE, loaded.ExitNodeConfig.Code);
            Assert.True(loaded.ExitNodeConfig.Strict);
            Assert.Equal(DnsPriority.Ipv6First, loaded.Dns.Priority);
            Assert.False(loaded.Functions.ReportCrashes);
        }

        [Fact]
        public void SectionsMissingFromTheFileGetDefaultsAndTheOthersAreRead()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(OnionFruitUserSettings.Location));
            File.WriteAllText(OnionFruitUserSettings.Location,
                "{\"tor_exit\":{\"alpha\":" + (int)CountryCode.NL + "},\"proxy\":{\"enabled\":true,\"type\":\"socks5\"}}");

            var settings = SettingsStorage.Load();

            Assert.Equal(CountryCode.NL, settings.ExitNodeConfig.Code);
            Assert.True(settings.Proxy.Enabled);
            Assert.Equal("socks5", settings.Proxy.Type);
            Assert.Equal(CountryCode.Null, settings.EntryNodeConfig.Code);
        }
    }
}
