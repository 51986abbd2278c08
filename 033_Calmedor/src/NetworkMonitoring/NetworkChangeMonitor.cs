/*
 * Turns the system-wide network address-change and availability-change notifications into one
 * NetworkChanged event. StartMonitoring subscribes to both NetworkChange events. Each callback
 * raises NetworkChanged with this monitor as sender and empty arguments, so subscribers cannot
 * tell which notification fired. The handler list is updated without locks so that add, remove and
 * raise can run on different threads.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;

namespace NetworkMonitoring;

internal class NetworkChangeMonitor
{
    private EventHandler networkChangedHandler;

    public event EventHandler NetworkChanged
    {
        add
        {
            EventHandler eventHandler;
            var networkChanged = this.networkChangedHandler;
            // Combines the handler into a snapshot, then publishes it only if the field still
            // holds that snapshot. If another thread changed the field in between, the loop
            // retries with the newer value.
            do
            {
                eventHandler = networkChanged;
                var value2 = (EventHandler)Delegate.Combine(eventHandler, value);
                networkChanged = Interlocked.CompareExchange(ref this.networkChangedHandler, value2, eventHandler);
            } while (networkChanged != eventHandler);
        }
        remove
        {
            EventHandler eventHandler;
            var networkChanged = this.networkChangedHandler;
            do
            {
                eventHandler = networkChanged;
                var value2 = (EventHandler)Delegate.Remove(eventHandler, value);
                networkChanged = Interlocked.CompareExchange(ref this.networkChangedHandler, value2, eventHandler);
            } while (networkChanged != eventHandler);
        }
    }

    /// <summary>
    /// Each call adds another pair of subscriptions, so calling this twice raises NetworkChanged
    /// twice per system change.
    /// </summary>
    public void StartMonitoring()
    {
        NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(this.OnNetworkAddressChanged);
        NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(this.OnNetworkAvailabilityChanged);
    }

    private void OnNetworkAddressChanged(object sender, EventArgs e)
    {
        this.RaiseNetworkChanged();
    }

    private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
    {
        this.RaiseNetworkChanged();
    }

    private void RaiseNetworkChanged()
    {
        // Copying to a local means a handler removed between the null check and the call cannot
        // lead to invoking null.
        var eventHandler = this.networkChangedHandler;
        if (eventHandler == null)
        {
            return;
        }
        eventHandler(this, EventArgs.Empty);
    }
}
