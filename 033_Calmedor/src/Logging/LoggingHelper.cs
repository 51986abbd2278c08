using System.Net.NetworkInformation;

namespace Logging
{
    internal static class LoggingHelper
    {
        /// <summary>
        /// The network interfaces of the machine.
        /// </summary>
        public static NetworkInterface[] GetAllNetworkInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces();
        }
    }
}
