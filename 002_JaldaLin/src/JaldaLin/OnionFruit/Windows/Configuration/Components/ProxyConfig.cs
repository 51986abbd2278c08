/*
 * Upstream proxy settings with change notifications, off by default. The type starts as the string
 * http, and the address and the creds value stay null until set.
 */
using Newtonsoft.Json;
using PostSharp.Patterns.Model;
using System;

namespace JaldaLin.OnionFruit.Windows.Configuration.Components
{
    [NotifyPropertyChanged]
    public class ProxyConfig
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; } = false;

        [JsonProperty("type")]
        public string Type { get; set; } = "http";

        [JsonProperty("address")]
        public string Address { get; set; } = null;

        [JsonProperty("creds")]
        public string Login { get; set; } = null;
    }
}
