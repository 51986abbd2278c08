using System;
using System.Collections.Generic;

namespace BraroTor.Client.Common.API
{
    /// <summary>
    /// A provider's web API: sign-in, the account, the server list and the public IP. The program
    /// picks one implementation and keeps it in GlobalInfo.APIInstance.
    /// </summary>
    public abstract class LoginAPI
    {
        private readonly Dictionary<String, VPNServerInfo> _vpnServers = new Dictionary<String, VPNServerInfo>();

        public String Token { get; protected set; }

        /// <summary>
        /// The public IP the API saw last.
        /// </summary>
        public String IPAddress { get; protected set; }

        /// <summary>
        /// The account type as shown to the user, e.g. "Free" or "Premium".
        /// </summary>
        public String UserAccountType { get; protected set; }

        /// <summary>
        /// The servers the account may see, by display name.
        /// </summary>
        public Dictionary<String, VPNServerInfo> VPNServers
        {
            get { return _vpnServers; }
        }

        public abstract event FunctionInvoker IPAddressUpdated;
        public abstract event FunctionInvoker VPNServersUpdated;

        public abstract API_IPInfo RefreshIP();
        public abstract bool Login(String user, String pass);
        public abstract bool Logout();
        public abstract API_UserInfo User();
        public abstract bool RefreshServerList();
    }
}
