using System.Management;
using RalriNex;
using Serilog;

namespace JaldaLin.OnionFruit.Windows.Components.Tor
{
    /// <summary>
    /// All three flags have private setters, so only this class can change them; each starts false.
    /// </summary>
    public class HostStatus
    {
        /// <summary>
        /// Returns a value indicating whether tor is installed on the OS
        /// </summary>
        public bool TorInstalled { get; private set; }

        /// <summary>
        /// Returns a value indicating whether you can change the tor connection country
        /// </summary>
        public bool CanSelectCountry { get; private set; }

        /// <summary>
        /// Returns a value indicating whether another copy of tor is in use
        /// </summary>
        public bool ProxyAlreadyInUse { get; private set; }
    }
}
