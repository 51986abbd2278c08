/*
 * Backs an account-linking button by exposing the device's linking status and the subscriber's
 * email as bindable properties. Initialize seeds both from the settings and subscription services,
 * then keeps them current through those services' change events. When the button's command runs,
 * it records the click and then opens a sign-out, email-verification or sign-in dialog chosen by
 * the current status, passing the click's action along. Until Initialize runs, both properties
 * hold their defaults.
 */
#region

using System;
using System.Windows.Input;
using Velbelor.Client.Interface.Tracking;
using Velbelor.Client.Interface.Views.Dialogs;
using Prism.Commands;
using Prism.Regions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.Linking;

#endregion

namespace Velbelor.Client.Interface.ViewModels
{
    public sealed class LinkingButtonViewModel : ClientViewModelBase
    {
        private string _userEmail;

        private DeviceLinkingStatus _linkingStatus;

        private readonly ICommand _linkCommand;

        public LinkingButtonViewModel()
        {
            // The command parameter is expected to be a UIEventDescription, which supplies both
            // the tracked click and the action forwarded to the dialog.
            _linkCommand =
                new DelegateCommand<UIEventDescription>(OnLinkCommand);
        }

        public ICommand LinkCommand
        {
            get { return _linkCommand; }
        }

        public string UserEmail
        {
            get { return _userEmail; }
            set { SetProperty(ref _userEmail, value); }
        }

        public DeviceLinkingStatus LinkingStatus
        {
            get { return _linkingStatus; }
            set { SetProperty(ref _linkingStatus, value); }
        }

        public override void Initialize()
        {
            base.Initialize();

            LinkingStatus = SettingsService.LinkingStatus.Value;
            UserEmail = SubscriptionService.SubscriptionInfo.Email;

            // The handlers are attached after the initial reads, so each later change replaces the
            // seeded value.
            SettingsService.LinkingStatus.ValueChanged +=
                (s, a) => { LinkingStatus = a.Value; };
            SubscriptionService.SubscriptionInfoChanged +=
                (s, a) => { UserEmail = a.Value.Email; };
        }

        private void OnLinkCommand(UIEventDescription description)
        {
            TrackUIClickEvent(description);

            NavigationParameters parameters = new NavigationParameters();
            // The dialog receives the action under the DialogParameters.Action key.
            parameters.Add(DialogParameters.Action, description.Action);
            // Only the three listed statuses open a dialog; any other status does nothing after
            // the click is tracked.
            switch (this.LinkingStatus)
            {
                case DeviceLinkingStatus.Confirmed:
                    DialogService.Show<SignOutDialog>(parameters, false);
                    break;
                case DeviceLinkingStatus.WaitingForConfirmation:
                    DialogService.Show<EmailVerificationDialog>(parameters
                        , false);
                    break;
                case DeviceLinkingStatus.NotLinked:
                    DialogService.Show<SignInDialog>(parameters, false);
                    break;
            }
        }
    }
}
