/*
 * Adds a change event and a raise method for IsEnabled, for internal consumers only.
 */
using Foundation.Common;

namespace Foundation.Networking.Availability
{
    internal interface INetworkChangePropertiesProviderInternal : INetworkChangePropertiesProvider
    {
        event ValueEventHandler<bool> IsEnabledChanged;

        void OnIsEnabledChanged(bool isEnabled);
    }
}
