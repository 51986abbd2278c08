using BraroTor.Client.Common;
using BraroTor.Client.Common.API;
using BraroTor.Client.Common.Services;
using ComLib;

namespace BraroTor.Helpers
{
    public static class Network
    {
        /// <summary>
        /// Asks the provider's API for the public IP. When it gives none and retry is set, the
        /// service's ARP cache is flushed first if flushARPCache is set, and the API is asked once more.
        /// </summary>
        public static API_IPInfo FetchIP(bool retry, bool flushARPCache)
        {
            var ip = GlobalInfo.APIInstance.RefreshIP();
            if (ip != null || !retry)
                return ip;

            if (flushARPCache)
            {
                GlobalLog.Instance.WriteToLog("No answer from the API: flushing the ARP cache", LogLevel.Warning);
                ServiceInterface.Instance.Connection.FlushARPCache();
            }
            return GlobalInfo.APIInstance.RefreshIP();
        }
    }
}
