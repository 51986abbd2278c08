namespace JaldaLin.OnionFruit.Windows.Components.Tor.Enums
{
    public enum TorState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }
}
