using Newtonsoft.Json;

namespace JaldaLin.OnionFruit.Windows.Configuration.Components
{
    /// <summary>
    /// Lines is kept as one formatted string rather than a list, so any splitting into separate
    /// bridges happens wherever it is consumed.
    /// </summary>
    public class BridgeConfig
    {
        /// <summary>
        /// Gets or sets whether Tor is configured to use bridges
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the formatted bridges
        /// </summary>
        [JsonProperty("bridge_lines")]
        public string Lines { get; set; }
    }
}
