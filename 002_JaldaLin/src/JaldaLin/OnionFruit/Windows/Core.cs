using JaldaLin.OnionFruit.Windows.Components.Network;

namespace JaldaLin.OnionFruit.Windows
{
    /// <summary>
    /// App-wide services shared by the windows
    /// </summary>
    public static class Core
    {
        public static NetworkConnection NetworkConnection { get; } = new NetworkConnection();
    }
}
