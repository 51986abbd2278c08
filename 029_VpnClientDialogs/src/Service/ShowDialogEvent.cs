/*
 * Prism event that Show publishes and DialogService handles on the UI thread.
 */
using Prism.Events;

namespace Vpn.Client.Dialogs.Service
{
    internal sealed class ShowDialogEvent : PubSubEvent<ShowDialogEventArgs>
    {
    }
}
