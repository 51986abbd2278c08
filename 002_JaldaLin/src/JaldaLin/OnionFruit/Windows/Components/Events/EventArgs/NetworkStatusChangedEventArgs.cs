namespace JaldaLin.OnionFruit.Windows.Components.Events.EventArgs
{
    public class NetworkStatusChangedEventArgs : System.EventArgs
    {
        public NetworkStatusChangedEventArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        public bool IsAvailable { get; }
    }
}
