using System.Threading.Tasks;
using Foundation.Update;
using Prism.Events;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Events;
using Vpn.Client.Interface.Extensions;

namespace Velbelor.Client.Interface.Services
{
    /// <summary>
    /// Tells the user that an update is being installed, as a NotificationMessageEvent like the
    /// client's other notices. The character's speech bubble closes itself after five seconds, so
    /// closing has nothing left to do.
    /// </summary>
    internal sealed class UpdateNotificator : IUpdateNotificator
    {
        private readonly IEventAggregator _eventAggregator;

        public UpdateNotificator(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator.ArgumentNotNull(nameof(eventAggregator));
        }

        public Task ShowNotification()
        {
            _eventAggregator.GetEvent<NotificationMessageEvent>().Publish(LocalizedResources.Notification_UpdateReady);
            return Task.CompletedTask;
        }

        public Task CloseNotification()
        {
            return Task.CompletedTask;
        }
    }
}
