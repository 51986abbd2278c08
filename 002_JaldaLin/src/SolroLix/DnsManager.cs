using JaldaLin.OnionFruit.Windows.Components.Network;
using JaldaLin.OnionFruit.Windows.Components.Network.Enums;
using System.Collections.Generic;
using System.Management;

namespace SolroLix
{
    internal static class DnsManager
    {
        // internal cache for spec inteface to save us filtering .net interfaces all the time
        private static IEnumerable<NetworkInterface> _activeInterfaces;

        private static bool CanUse { get; }

        /// <summary>
        /// Interfaces type that OnionFruit supports
        /// </summary>
        public static IEnumerable<NetworkInterface> PhysicalInterfaces => null;
    }
}
