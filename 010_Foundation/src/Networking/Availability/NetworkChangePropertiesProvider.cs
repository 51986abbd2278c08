/*
 * Holds the network-change settings. Only IsEnabled raises a notification, and only when its value
 * actually changes.
 */
using Foundation.Common;

namespace Foundation.Networking.Availability
{
    internal sealed class NetworkChangePropertiesProvider
        : INetworkChangePropertiesProviderInternal
        , INetworkChangePropertiesProvider
    {
        private bool _isEnabled;

        public event ValueEventHandler<bool> IsEnabledChanged;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Setting the same value again emits nothing, so listeners such as
                // NetworkChangeManager don't redo their subscription.
                if (_isEnabled == value)
                {
                    return;
                }

                // The field is updated before emitting, so handlers that read IsEnabled see the
                // new value.
                _isEnabled = value;
                ((INetworkChangePropertiesProviderInternal) this).OnIsEnabledChanged(value);
            }
        }

        /// <summary>
        /// The turn-on flags are plain properties with no change event; consumers pick up new
        /// values on their next read.
        /// </summary>
        public bool TurnOnForSafeHotspots { get; set; }

        public bool TurnOnForUnsafeHotspots { get; set; }

        public bool TurnOnForOtherNetworks { get; set; }

        /// <summary>
        /// Explicit implementation, reachable only through the internal interface, which is why the
        /// setter casts this.
        /// </summary>
        void INetworkChangePropertiesProviderInternal.OnIsEnabledChanged(bool isEnabled)
        {
            IsEnabledChanged.SafeEmit(this, isEnabled);
        }
    }
}
