using System.Net.NetworkInformation;

namespace Logging
{
    internal static class LoggingHelper
    {
        /// <summary>
        /// The network interfaces of the machine.
        /// </summary>
        public static NetworkInterface[] cLok0FJFRV()
        {
            return NetworkInterface.GetAllNetworkInterfaces();
        }
    }
}
