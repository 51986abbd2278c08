using JaldaLin.OnionFruit.Windows.Components.Events.EventArgs;
using Serilog;

namespace JaldaLin.OnionFruit.Windows.Components.Events
{
    /// <summary>
    /// Handlers the main window attaches to the network and Tor events
    /// </summary>
    public static class EventHandlers
    {
        public static void NetworkConnectionStatusChanged(object sender, NetworkStatusChangedEventArgs e)
        {
            Log.Information("Network available: {Available}", e.IsAvailable);
        }

        public static void TorStateChange(object sender, TorStateChangedEventArgs e)
        {
            Log.Information("Tor state: {State}", e.State);
        }
    }
}
