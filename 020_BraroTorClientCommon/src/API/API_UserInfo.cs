using System;

namespace BraroTor.Client.Common.API
{
    /// <summary>
    /// The signed-in account as the provider's API reports it. Bw and BwAvailable are in MB;
    /// BwAvailable -1 means unlimited.
    /// </summary>
    public class API_UserInfo
    {
        public String Type { get; set; }
        public int Bw { get; set; }
        public int BwAvailable { get; set; }
        public String ExpiresAt { get; set; }
        public String Username { get; set; }
    }
}
