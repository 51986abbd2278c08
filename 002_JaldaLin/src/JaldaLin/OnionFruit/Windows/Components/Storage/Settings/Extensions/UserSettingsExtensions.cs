using JaldaLin.OnionFruit.Windows.Configuration;
using JaldaLin.OnionFruit.Windows.Configuration.Components;

namespace JaldaLin.OnionFruit.Windows.Components.Storage.Settings.Extensions
{
    public static class UserSettingsExtensions
    {
        /// <summary>
        /// Gives every section the settings file left out its default values
        /// </summary>
        public static OnionFruitUserSettings WithDefaults(this OnionFruitUserSettings settings)
        {
            settings.EntryNodeConfig ??= new CountryConfig();
            settings.ExitNodeConfig ??= new CountryConfig();
            settings.Functions ??= new FeatureFlags();
            settings.ConnectedLanding ??= new LandingConfig();
            settings.DisconnectedLanding ??= new LandingConfig();
            settings.Proxy ??= new ProxyConfig();
            settings.Bridge ??= new BridgeConfig();
            settings.Dns ??= new DnsConfig();
            return settings;
        }
    }
}
