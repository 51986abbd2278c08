using System;

namespace BraroTor.Client.Common.API
{
    /// <summary>
    /// One server as the server lists show it: name, flag (country code), host and whether the
    /// account may use it.
    /// </summary>
    public class API_NetworkInfo
    {
        public String DisplayName { get; set; }
        public String Flag { get; set; }
        public String HostName { get; set; }
        public bool CanUse { get; set; }
    }
}
