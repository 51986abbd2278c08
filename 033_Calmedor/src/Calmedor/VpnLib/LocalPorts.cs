using System.Net;
using System.Net.Sockets;

namespace Calmedor.VpnLib
{
    internal static class LocalPorts
    {
        /// <summary>
        /// A port that is free on this machine now; the system picks it for a listener that is
        /// closed again at once.
        /// </summary>
        public static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
