/*
 * Signs the user in, links and unlinks this device to an account, and keeps the stored linking
 * status in step with the backend and the user type. Each public operation calls the API client,
 * writes the outcome into the settings' LinkingStatus and then asks the subscription service to
 * refresh. Linking also shows a dialog, passes an error tag to the caller's tracking callback and
 * starts a timer. The timer refreshes subscription info every five seconds until the status
 * becomes Confirmed or its tries run out. User type changes from the user service also overwrite
 * the linking status, so Dispose unhooks that handler and stops the timer.
 */
using Foundation.Annotations;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Foundation.Backend;
using Foundation.UnifiedApi;
using Foundation.Common.Rpc.Subscription;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Services.Properties;
using Vpn.Client.Services.Subscription;
using Foundation.Common;
using Foundation.Common.Threading;

namespace Vpn.Client.Services.Linking
{
    internal sealed class LinkingService : ILinkingService, IDisposable
    {
        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the latest polling timer. A new link attempt disposes and replaces it, and the
        /// timer clears it when it stops itself.
        /// </summary>
        private System.Threading.Timer _updateLinkingStatusTimer;

        public LinkingService(IApiClient apiClient,
            IDialogService dialogService,
            IApplicationSettingsService settingsService,
            ISubscriptionService subscriptionService,
            IUserService userService
            )
        {
            ApiClient = Check.NotNull(apiClient, nameof(apiClient));
            DialogService = Check.NotNull(dialogService, nameof(dialogService));
            SettingsService = Check.NotNull(settingsService, nameof(settingsService));
            SubscriptionService = Check.NotNull(subscriptionService, nameof(subscriptionService));
            UserService = Check.NotNull(userService, nameof(userService));

            // The handler stays attached for the service's whole life. Dispose is the only place
            // that detaches it.
            UserService.UserTypeChanged += HandleUserTypeChanged;
        }

        private IApiClient ApiClient { get; }

        private IDialogService DialogService { get; }

        private ISubscriptionService SubscriptionService { get; }

        private IApplicationSettingsService SettingsService { get; }

        private IUserService UserService { get; }

        public void Dispose()
        {
            UserService.UserTypeChanged -= HandleUserTypeChanged;
            // The timer exists only after LinkDevice has run at least once, hence the null check.
            _updateLinkingStatusTimer?.Dispose();
        }

        /// <summary>
        /// A non-anonymous result marks the device Confirmed, while an anonymous one leaves the
        /// stored status untouched. Subscription info is refreshed in both cases. There is no catch
        /// here, so API errors reach the caller, unlike in LinkDevice and UnlinkDevice.
        /// </summary>
        public async Task<SubscriptionInfo> SignIn(string email, string password)
        {
            var subscriptionStatus = await ApiClient.SignIn(new SignInInfo
            {
                Login = email,
                Password = password
            });

            if (!subscriptionStatus.IsAnonymous)
            {
                SettingsService.LinkingStatus.Value = DeviceLinkingStatus.Confirmed;
            }

            await SubscriptionService.UpdateSubscriptionInfo();

            return new SubscriptionInfo(subscriptionStatus);
        }

        public async Task LinkDevice(string email, Action<string> trackingAction)
        {
            // Everything after this, including the argument checks, runs on a thread pool thread.
            await default(SwitchToThreadPool);

            Check.NotNull(email, nameof(email));
            Check.NotNull(trackingAction, nameof(trackingAction));

            // If the API throws UnifiedApiException, TryLinkDevice returns UnknownError instead,
            // so ProcessLinkStatus still reports an outcome.
            var linkDeviceStatus = await TryLinkDevice(email);
            ProcessLinkStatus(linkDeviceStatus, email, trackingAction);

            await SubscriptionService.UpdateSubscriptionInfo();
        }

        public async Task UnlinkDevice()
        {
            await default(SwitchToThreadPool);

            try
            {
                // Local email and status are cleared only when the backend confirms the session is
                // anonymous; otherwise nothing local changes.
                var subscriptionStatus = await ApiClient.SignOut();
                if (subscriptionStatus.IsAnonymous)
                {
                    SettingsService.UserEmailAddress.Value = string.Empty;
                    SettingsService.LinkingStatus.Value = DeviceLinkingStatus.NotLinked;

                    await SubscriptionService.UpdateSubscriptionInfo();
                }
            }
            catch (UnifiedApiException ex)
            {
                // API failures are logged and swallowed, so the returned task completes normally.
                Logger.Error(ex, "Failed to unlink device");
            }
        }

        private void ProcessLinkStatus(DeviceLinkStatus status, string email, Action<string> trackingAction)
        {
            // Polling starts for every outcome, errors included, before the switch. It stops once
            // settings show Confirmed or after its tries are used up.
            StartUpdateLinkingStatusTimer(DeviceLinkingStatus.Confirmed);

            switch (status)
            {
                case DeviceLinkStatus.WaitingConfirmation:
                    DialogService.ShowSuccess(string.Format(CultureInfo.CurrentCulture, Resources.SignIn_CheckYourInbox, email));
                    // A null argument to the tracking callback signals success, and the failure
                    // cases pass the "unable link" tag.
                    trackingAction(null);
                    break;
                case DeviceLinkStatus.Confirmed:
                    DialogService.ShowSuccess(Resources.SignIn_LinkedSuccessfully);
                    trackingAction(null);
                    break;
                case DeviceLinkStatus.UnableToConfirm:
                case DeviceLinkStatus.UnableToLink:
                    DialogService.ShowError(Resources.SignIn_UnableToLink);
                    trackingAction("unable link");
                    break;
                case DeviceLinkStatus.UnknownError:
                    DialogService.ShowError(Resources.SignIn_UnableToLinkTryAgain);
                    trackingAction("unable link");
                    break;
                case DeviceLinkStatus.DeviceLimitReached:
                    DialogService.ShowError(Resources.SignIn_LimitReached);
                    trackingAction("unable link");
                    break;
                default:
                    // Any status outside the listed cases would throw here. TryLinkDevice throws
                    // for the same unlisted values first.
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        private async Task<DeviceLinkStatus> TryLinkDevice(string email)
        {
            // This default is what gets returned when the API call throws UnifiedApiException.
            var status = DeviceLinkStatus.UnknownError;
            try
            {
                status = await ApiClient.LinkDevice(email);
                switch (status)
                {
                    case DeviceLinkStatus.WaitingConfirmation:
                        // Only the two positive outcomes write settings. Failure outcomes keep
                        // whatever status was stored before.
                        SettingsService.LinkingStatus.Value = DeviceLinkingStatus.WaitingForConfirmation;
                        break;
                    case DeviceLinkStatus.Confirmed:
                        SettingsService.LinkingStatus.Value = DeviceLinkingStatus.Confirmed;
                        break;
                    case DeviceLinkStatus.UnknownError:
                    case DeviceLinkStatus.UnableToConfirm:
                    case DeviceLinkStatus.UnableToLink:
                    case DeviceLinkStatus.DeviceLimitReached:
                        break;
                    default:
                        // This exception is not a UnifiedApiException, so it escapes the catch
                        // below and faults LinkDevice.
                        throw new NotSupportedException(string.Format("Device link status is not supported: {0}.", status));
                }
            }
            catch (UnifiedApiException ex)
            {
                Logger.Error(ex, "Failed to link device");
            }

            return status;
        }

        private void StartUpdateLinkingStatusTimer(DeviceLinkingStatus desiredStatus)
        {
            // 120 tries at a 5-second period: ticks 1 to 120 see tries from 120 down to 1, and
            // tick 121 sees 0 and stops, so polling lasts about ten minutes.
            var tries = 2 * 60;

            // Disposing the previous timer keeps a single poll running.
            _updateLinkingStatusTimer?.Dispose();
            // The variable is declared before it is assigned so that the callback can capture it
            // and dispose itself.
            System.Threading.Timer timer = null;
            timer = new System.Threading.Timer(state =>
            {
                // The refresh is not awaited, so the status check on the next line may still read
                // a value from an earlier refresh.
                SubscriptionService.UpdateSubscriptionInfo();
                if (tries-- == 0 || SettingsService.LinkingStatus.Value == desiredStatus)
                {
                    // This disposes only this timer and clears the field only if it still
                    // holds this timer, so a newer timer keeps running.
                    timer.Dispose();
                    System.Threading.Interlocked.CompareExchange(ref _updateLinkingStatusTimer, null, timer);
                }
            }, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
            // The first callback is due five seconds after construction, so it runs after this
            // assignment unless the thread stalls.
            _updateLinkingStatusTimer = timer;
        }

        private void HandleUserTypeChanged(object sender, ValueEventArgs<UserType> e)
        {
            // Premium maps to Confirmed and Free to NotLinked. Any other user type leaves the
            // status unchanged.
            if (e.Value == UserType.Premium)
            {
                SettingsService.LinkingStatus.Value = DeviceLinkingStatus.Confirmed;
            }
            else if (e.Value == UserType.Free)
            {
                SettingsService.LinkingStatus.Value = DeviceLinkingStatus.NotLinked;
            }
        }
    }
}
