/*
 * Country selection stored under JSON keys alpha and strict, defaulting to CountryCode.Null and
 * non-strict, with PostSharp change notifications.
 */
using Bia.Countries.Iso3166;
using Newtonsoft.Json;
using PostSharp.Patterns.Model;

namespace JaldaLin.OnionFruit.Windows.Configuration.Components
{
    [NotifyPropertyChanged]
    public class CountryConfig
    {
        [JsonProperty("alpha")]
        public CountryCode Code { get; set; } = CountryCode.Null;

        [JsonProperty("strict")]
        public bool Strict { get; set; } = false;
    }
}
