/*
 * Landing page settings with change notifications, enabled by default and pointing at the
 * DefaultUrl constant, stored under the JSON keys enabled and location.
 */
using Newtonsoft.Json;
using PostSharp.Patterns.Model;

namespace JaldaLin.OnionFruit.Windows.Configuration.Components
{
    [NotifyPropertyChanged]
    public class LandingConfig
    {
        private const string DefaultUrl = "https://status.example/onionfruit/status";

        [JsonProperty("enabled")]
        public bool Enabled { get; set; } = true;

        [JsonProperty("location")]
        public string Location { get; set; } = DefaultUrl;
    }
}
