using BraroTor.Client.Common.Helpers;
using ComLib;

namespace GardeRo.Helpers
{
    public static class ReconnectHelper
    {
        /// <summary>
        /// Ends the attempts to bring a dropped connection back (the service's connection watcher
        /// and the client's redial): with disconnect, the connection is ended as the user's.
        /// </summary>
        public static void StopReconnectAttempts(bool disconnect)
        {
            if (disconnect)
                RasHelper.Instance.Disconnect(VPNConnectionDisconnectReason.Normal);
        }
    }
}
