using System;

namespace BraroTor.Client.Common.API
{
    /// <summary>
    /// The public IP the provider's API sees, and whether it is one of the provider's servers.
    /// </summary>
    public class API_IPInfo
    {
        public String IP { get; set; }
        public bool IsConnected { get; set; }
    }
}
