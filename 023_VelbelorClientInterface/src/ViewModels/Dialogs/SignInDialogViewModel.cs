using Prism.Commands;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
    using System.ComponentModel;

    using Dialogs;
    using Views;

    using Foundation.Common;
    using Foundation.Common.Data;

    using NLog;

    using Prism.Regions;

    using Unity;

    using Vpn.Client.Interface.Common;
    using Vpn.Client.Interface.Tracking;
    using Vpn.Client.Services;
    using Vpn.Client.Services.Linking;

    using ICommand = System.Windows.Input.ICommand;

    /// <summary>
    /// Represents the device linking view model.
    /// </summary>
    internal sealed class SignInDialogViewModel : FolderViewModel, IDataErrorInfo
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private string _email;
        private bool _isWaiting;
        /// <summary>
        /// This flag holds back the e-mail validation error until the user has submitted once, so
        /// an empty or partial address shows no error while it is being typed.
        /// </summary>
        private bool _submitted;

        private ICommand _signInOrWithoutEmailCommand;

        /// <summary>
        /// Gets the command associated with the sign-in button.
        /// </summary>
        public ICommand SignInCommand
        {
            // The command is created on first access and then cached, so every binding shares one
            // instance.
            get { return _signInOrWithoutEmailCommand ?? (_signInOrWithoutEmailCommand = new DelegateCommand(OnSignInOrWithoutEmailCommand)); }
        }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        public string Email
        {
            get { return _email; }
            set
            {
                // Any edit to the address clears the submitted state, which hides the validation
                // error until the next submit.
                _submitted = false;
                SetProperty(ref _email, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is waiting (in progress).
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is waiting; otherwise, <c>false</c>.
        /// </value>
        public bool IsWaiting
        {
            get { return _isWaiting; }
            set { SetProperty(ref _isWaiting, value); }
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        /// <returns>An error message indicating what is wrong with this object. The default is an empty string ("").</returns>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the linking service.
        /// </summary>
        [Dependency]
        internal ILinkingService LinkingService { get; set; }

        /// <summary>
        /// Gets the error message for the specified column/property name.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>Error message associated with the specified property.</returns>
        public string this[string propertyName]
        {
            get
            {
                string result = null;
                // An error is returned only for Email, and only after a submit, when the address
                // fails the check; every other property always reports no error.
                if (propertyName == nameof(Email) && _submitted && !StringUtils.IsValidEmail(Email))
                {
                    result = LocalizedResources.Link_Error_InvalidEmail;
                }

                return result;
            }
        }

        /// <summary>
        /// Called when the view model is navigated to.
        /// </summary>
        /// <param name="ctx">The navigation context.</param>
        public override void OnNavigatedTo(NavigationContext ctx)
        {
            base.OnNavigatedTo(ctx);
            // The cast requires the Text parameter to be a string or null; any other type throws
            // an InvalidCastException during navigation.
            Notes = (string) ctx.Parameters[NavigationConstants.Text];
            TrackUIViewEvent("Placement:FullScreenV8|Title:Link PC to Other devices", Notes);
            IsWaiting = false;
            // Prefilling the address goes through the setter, so it also resets _submitted and no
            // stale error appears when the screen reopens.
            Email = SettingsService.UserEmailAddress.Value;
        }

        /// <summary>
        /// Called when the sign-in command is executed; links this device to the entered email address.
        /// </summary>
        private async void OnSignInOrWithoutEmailCommand()
        {
            _submitted = true;
            // Raising the notification makes WPF re-query the indexer now that _submitted is true,
            // so an invalid address shows its error immediately.
            RaisePropertyChanged(nameof(Email));
            // If Email is null, this call may throw, depending on how the IsValidEmail extension
            // handles null input.
            if (false == Email.IsValidEmail())
            {
                TrackUIClickEvent("Action:ViewTab|ButtonText:Next|Option:EmailAddress|Error:Invalid email address");
                return;
            }

            IsWaiting = true;
            // The address is saved before the link attempt, so it persists even when LinkDevice
            // fails.
            SettingsService.UserEmailAddress.Value = Email;
            try
            {
                await LinkingService.LinkDevice(Email, TrackUIClickEvent);
            }
            catch (System.Exception e)
            {
                Logger.Error(e, "Link device from link vm");
                TrackUIClickEvent("Action:ViewTab|ButtonText:Next|Option|ClickerURL:/account/getCode");
                DialogService.ShowError(LocalizedResources.SignIn_UnableToLink);
            }
        }

        /// <summary>
        /// Tracks the UI click event.
        /// </summary>
        /// <param name="text">Notes to be sent (error)</param>
        private void TrackUIClickEvent(string text)
        {
            IUIClickWithErrorEvent description = DataContract.Create<IUIClickWithErrorEvent>();
            description.Placement = "Placement:FullScreenV8";
            description.Action = "Action:ViewTab";
            // Any non-blank text is treated as an error, so null, empty or whitespace text is
            // reported as Error:0.
            description.Error = !string.IsNullOrWhiteSpace(text) ? "Error:1" : "Error:0";
            description.Notes = text;
            EventTracker.Track(description);
        }
    }
}
