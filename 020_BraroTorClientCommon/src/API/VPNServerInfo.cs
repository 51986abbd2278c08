using System;
using Newtonsoft.Json;

namespace BraroTor.Client.Common.API
{
    /// <summary>
    /// A VPN server of the provider; the selected one is saved in the settings.
    /// </summary>
    public class VPNServerInfo
    {
        [JsonProperty("Host")]
        public String Host { get; set; }

        [JsonProperty("Country")]
        public String Country { get; set; }
    }
}
