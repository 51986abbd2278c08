/*
 * Turns connection and adapter error conditions into user-facing messages. Most methods publish a
 * localized string on the NotificationMessageEvent through the event aggregator, leaving display
 * to its subscribers; the adapter-removed message first inserts the product's display name.
 * Protocol settings errors instead open an error dialog whose action button closes the dialog and
 * navigates to the protocols view.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Velbelor.Client.Interface.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Foundation.Sdk;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Events;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Services;

namespace Velbelor.Client.Interface.Services
{
    public class ErrorNotificationService : IErrorNotificationService
    {
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Used only for its DisplayName in the adapter-removed message.
        /// </summary>
        private readonly IProductInstance productInstance;
        private readonly IDialogService dialogService;
        private readonly INavigationService navigationService;

        /// <summary>
        /// Dependencies are checked and stored in a different order from the parameters; each is
        /// independent of the others, so the order has no effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ErrorNotificationService(
            IEventAggregator eventAggregator,
            IProductInstance productInstance,
            IDialogService dialogService,
            INavigationService navigationService)
        {
            this.navigationService = navigationService.ArgumentNotNull(nameof(navigationService));
            this.dialogService = dialogService.ArgumentNotNull(nameof(dialogService));
            this.eventAggregator = eventAggregator.ArgumentNotNull(nameof(eventAggregator));
            this.productInstance = productInstance.ArgumentNotNull(nameof(productInstance));
        }

        /// <summary>
        /// These private getters return the injected fields as they are; every method below reads
        /// its dependency through them.
        /// </summary>
        private IEventAggregator EventAggregator
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return eventAggregator; }
        }

        private IProductInstance ProductInstance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return productInstance; }
        }

        private IDialogService DialogService
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return dialogService; }
        }

        private INavigationService NavigationService
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return navigationService; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowNoInternetConnectionError()
        {
            // GetEvent is looked up on each call rather than cached; publishing hands the string
            // to whatever subscribers are registered, and with none the message is not shown.
            EventAggregator
                .GetEvent<NotificationMessageEvent>()
                .Publish(LocalizedResources.Connection_NoInternetConnection);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowAdapterBusyError()
        {
            EventAggregator
                .GetEvent<NotificationMessageEvent>()
                .Publish(LocalizedResources.Notification_AdapterIsBusy);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowAdapterDisabledError()
        {
            EventAggregator
                .GetEvent<NotificationMessageEvent>()
                .Publish(LocalizedResources.Notification_AdapterIsDisabled);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowAdapterRemovedError()
        {
            // The localized text is used as a composite format string with the display name as
            // argument {0}; InvariantCulture governs only how that argument is formatted, and a
            // resource with a placeholder above {0} would make string.Format throw a
            // FormatException.
            EventAggregator
                .GetEvent<NotificationMessageEvent>()
                .Publish(string.Format(CultureInfo.InvariantCulture, LocalizedResources.Notification_AdapterNotFound, ProductInstance.DisplayName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowHardwareDisabledError()
        {
            EventAggregator
                .GetEvent<NotificationMessageEvent>()
                .Publish(LocalizedResources.Notification_AdapterHardwareIsDisabled);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowAdapterError()
        {
            EventAggregator
                .GetEvent<NotificationMessageEvent>()
                .Publish(LocalizedResources.Notification_AdapterError);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowIpCollisionError()
        {
            EventAggregator
                .GetEvent<NotificationMessageEvent>()
                .Publish(LocalizedResources.Notification_IpCollision);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowLocationUnavailableError()
        {
            EventAggregator
                .GetEvent<NotificationMessageEvent>()
                .Publish(LocalizedResources.Notification_LocationUnavailable);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowProtocolSettingsError()
        {
            // A new command is built on each call and bound to ExecuteSettingsCommand, which needs
            // the dialog and navigation services held by this instance.
            DelegateCommand command = new DelegateCommand(ExecuteSettingsCommand);

            // Unlike the other methods this goes through the dialog service, with the second
            // resource as the action label and the command run when it is chosen.
            DialogService.ShowErrorWithAction(
                LocalizedResources.Notification_ProtocolError,
                LocalizedResources.Notification_Settings,
                command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowCantConnect()
        {
            EventAggregator
                .GetEvent<NotificationMessageEvent>()
                .Publish(LocalizedResources.Connection_CantConnect);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteSettingsCommand()
        {
            // The dialog is dismissed before navigating so the error dialog does not remain over
            // the protocols view.
            DialogService.DismissDialog();
            NavigationService.NavigateTo<ProtocolsView>();
        }
    }
}
