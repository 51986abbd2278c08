using JaldaLin.OnionFruit.Windows.Configuration.Components;
using JaldaLin.OnionFruit.Windows.Extensions;
using Newtonsoft.Json;
using PostSharp.Patterns.Model;
using System.IO;

namespace JaldaLin.OnionFruit.Windows.Configuration
{
    /// <summary>
    /// Represents the user configuration for OnionFruit
    /// </summary>
    [NotifyPropertyChanged]
    public class OnionFruitUserSettings
    {
        /// <summary>
        /// Gets the file storing OnionFruit's settings
        /// </summary>
        public static string Location
        {
            // Static, so it is not serialised with the instance and the settings file does not
            // store its own path.
            get
            {
                // The path is rebuilt on each read rather than cached, so it follows whatever the
                // "UseConfig" location resolves to at that moment.
                return Path.Combine(AppLocation.ExpandLocalAppPath("UseConfig"), $"onionfruit.json");
            }
        }

        #region TorConfig

        /// <summary>
        /// Gets or sets the preferred entry node
        /// </summary>
        [JsonProperty("tor_entry")]
        public CountryConfig EntryNodeConfig { get; set; }

        /// <summary>
        /// Gets or sets the preferred exit node
        /// </summary>
        [JsonProperty("tor_exit")]
        public CountryConfig ExitNodeConfig { get; set; }

        /// <summary>
        /// Gets or sets the enabled features
        /// </summary>
        [JsonProperty("functions")]
        public FeatureFlags Functions { get; set; }

        /// <summary>
        /// Gets or sets the landing page shown on startup if connected to Tor
        /// </summary>
        [JsonProperty("connected_landing")]
        public LandingConfig ConnectedLanding { get; set; }

        /// <summary>
        /// Gets or sets the landing page shown on startup if NOT connected to Tor
        /// </summary>
        [JsonProperty("disconnected_landing")]
        public LandingConfig DisconnectedLanding { get; set; }

        /// <summary>
        /// Gets or sets the proxy configuratino
        /// </summary>
        [JsonProperty("proxy")]
        public ProxyConfig Proxy { get; set; }

        /// <summary>
        /// Gets or sets the bridge configuration
        /// </summary>
        [JsonProperty("bridges")]
        public BridgeConfig Bridge { get; set; }
        
        /// <summary>
        /// Gets or sets the DNS configuration
        /// </summary>
        [JsonProperty("dns")]
        public DnsConfig Dns { get; set; }

        #endregion TorConfig
    }
}
