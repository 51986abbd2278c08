using JaldaLin.OnionFruit.Windows.Components.Tor.Enums;

namespace JaldaLin.OnionFruit.Windows.Components.Events.EventArgs
{
    public class TorStateChangedEventArgs : System.EventArgs
    {
        public TorStateChangedEventArgs(TorState state)
        {
            State = state;
        }

        public TorState State { get; }
    }
}
