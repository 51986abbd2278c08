using System;
using JaldaLin.OnionFruit.Windows.Components.Events.EventArgs;

namespace JaldaLin.OnionFruit.Windows.Tor
{
    /// <summary>
    /// Static access to the Tor connection for the windows
    /// </summary>
    public static class TorFacade
    {
        /// <summary>
        /// Gets whether Tor is connected
        /// </summary>
        public static bool IsConnected { get; private set; }

        /// <summary>
        /// Raised when the Tor connection state changes
        /// </summary>
        public static event EventHandler<TorStateChangedEventArgs> ConnectionChange;
    }
}
