using System;
using System.ComponentModel;
using System.Windows.Input;
using Foundation.Common.Data;
using NLog;
using Prism.Commands;
using Prism.Regions;
using Velbelor.Client.Interface.Helpers;
using Unity;
using Vpn.Client.Services.Linking;
using Vpn.Client.Interface.Tracking;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
    /// <summary>
    /// Link device view model
    /// </summary>
    internal sealed class EmailVerificationDialogViewModel : BaseDialogViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Email address
        /// </summary>
        private string _email;

        /// <summary>
        /// Is connecting flag
        /// </summary>
        private bool _isConnecting;

        /// <summary>
        /// Is validation needed flag
        /// </summary>
        private bool _isValidationNeeded;

        /// <summary>
        /// Resend email command
        /// </summary>
        private ICommand _resendEmailCommand;

        /// <summary>
        /// Gets the resend email command
        /// </summary>
        public ICommand ResendEmailCommand => _resendEmailCommand ?? (_resendEmailCommand = new DelegateCommand(ResendEmail));

        /// <summary>
        /// Emain address
        /// </summary>
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                // Editing the address hides the error until the next resend try, so the field is
                // not flagged while the user types.
                _isValidationNeeded = false;

                SetProperty(ref _email, value);
            }
        }

        /// <summary>
        /// Gets a value indicating if waiting server response
        /// </summary>
        public bool IsWaiting
        {
            get
            {
                return _isConnecting;
            }
            set
            {
                SetProperty(ref _isConnecting, value);
            }
        }

        /// <summary>
        /// On navigation done
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // The placement parameter must be a string or absent; a value of another type makes
            // this cast throw.
            Notes = (string)navigationContext.Parameters[VelbelorNavParameterNames.SubscriptionViewModePlacement];

            TrackUIViewEvent("ResendLink", Notes);

            // Cleared on every navigation here, since a resend from an earlier showing may have
            // left it set.
            IsWaiting = false;

            // Pre-fills with the stored address; setting Email here also resets the validation
            // flag.
            Email = SettingsService.UserEmailAddress.Value;
        }

        /// <summary>
        /// Resend email
        /// </summary>
        private async void ResendEmail()
        {
            // Turns validation on and raises a change for Email so the binding asks the indexer
            // again and shows any error at once.
            _isValidationNeeded = true;
            RaisePropertyChanged(nameof(Email));

            if (ValidationHelper.IsValidEMail(Email))
            {
                // IsWaiting is not set back to false after sending here; only the next navigation
                // clears it.
                IsWaiting = true;
                // The address is saved before sending, so it stays stored even if linking fails.
                SettingsService.UserEmailAddress.Value = Email;
                try
                {
                    // LinkDevice reports its outcome through ReportTracking; exceptions get their
                    // own tracking and an error dialog below.
                    await LinkingService.LinkDevice(Email, ReportTracking);
                }
                catch (Exception exc)
                {
                    _logger.Error(exc, "LinkDevice");
                    ReportTracking("Unhandled");
                    DialogService.ShowError(Vpn.Client.Interface.Common.LocalizedResources.SignIn_UnableToLink);
                }
            }
        }

        /// <summary>
        /// Send report tracking
        /// </summary>
        private void ReportTracking(string error)
        {
            var description = DataContract.Create<IUIClickWithErrorEvent>();
            description.Placement = "EmailValidation";
            description.Action = "SendLink";
            // A null, empty or blank error counts as Success; any other text is a Failure, and the
            // text goes in Notes.
            description.Error = !string.IsNullOrWhiteSpace(error) ? "Failure" : "Success";
            description.Notes = error;
            EventTracker.Track(description);
        }

        /// <summary>
        /// Gets the service
        /// </summary>
        [Dependency]
        internal ILinkingService LinkingService { get; set; }

        #region Input validation

        /// <summary>
        /// Validate
        /// </summary>
        public string Error => null;

        /// <summary>
        /// Validate
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == nameof(Email))
                {
                    // Email only shows an error once a resend has been tried and the address fails
                    // the same check used before sending.
                    if (_isValidationNeeded && !ValidationHelper.IsValidEMail(Email))
                    {
                        result = Vpn.Client.Interface.Common.LocalizedResources.Link_Error_InvalidEmail;
                    }
                }
                return result;
            }
        }
        #endregion
    }
}
