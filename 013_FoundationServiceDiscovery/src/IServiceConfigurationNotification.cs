/*
 * Raises ConfigurationChanged with ConfigurationChangedEventArgs when discovered configuration
 * changes.
 */
#region

using System;

#endregion

namespace Foundation.ServiceDiscovery
{
    public interface IServiceConfigurationNotification
    {
        event EventHandler<ConfigurationChangedEventArgs> ConfigurationChanged;
    }
}
