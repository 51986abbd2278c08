/*
 * Shows alerts by publishing a request and handling it on the UI thread. ShowError, ShowSuccess
 * and ShowErrorWithAction pack their arguments into navigation parameters and call Show with
 * auto-hide on. Show publishes ShowDialogEvent with the view's type name. The handler that the
 * constructor subscribes numbers the dialog, may start a hide timer, navigates DialogRegion to the
 * view and sets the shared visibility flag. Each timer hides only the dialog it was started for.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Foundation.Annotations;
using NLog;
using Prism.Events;
using Prism.Regions;
using Vpn.Client.Dialogs.Properties;
using Vpn.Client.Dialogs.Views;
using Vpn.Client.Infrastructure.Navigation;

namespace Vpn.Client.Dialogs.Service
{
    public class DialogService : IDialogService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised once per shown dialog; a timer hides only if this still equals the id it
        /// captured. Example: A is shown as id 1, B as id 2 two seconds later, and at four seconds
        /// A's timer sees 2 ≠ 1 and leaves B visible.
        /// </summary>
        private int _currentDialogId;

        public DialogService(
            [NotNull] IDialogVisibility dialogVisibility,
            [NotNull] INavigationService navigationService,
            [NotNull] IEventAggregator eventAggregator)
        {
            DialogVisibility = Check.NotNull(dialogVisibility, nameof(dialogVisibility));
            NavigationService = Check.NotNull(navigationService, nameof(navigationService));
            EventAggregator = Check.NotNull(eventAggregator, nameof(eventAggregator));

            // The handler runs on the UI thread, which ScheduleAutoHide relies on when it takes
            // the current synchronization context.
            EventAggregator
                .GetEvent<ShowDialogEvent>()
                .Subscribe(OnShowDialogEvent, ThreadOption.UIThread);
        }

        /// <summary>
        /// Four seconds by default; subclasses may override it.
        /// </summary>
        protected virtual TimeSpan AutoHideDelay => TimeSpan.FromSeconds(4);

        private IDialogVisibility DialogVisibility { get; }

        private INavigationService NavigationService { get; }

        private IEventAggregator EventAggregator { get; }

        public void ShowError(string message)
        {
            var parameters =
                new NavigationParameters
                { { "message", message } };

            ShowError(parameters);
        }

        public void ShowErrorWithAction(string message, string actionTitle, ICommand actionCommand)
        {
            var parameters =
                new NavigationParameters
                {
                    { "message", message },
                    { "actionTitle", actionTitle },
                    { "actionCommand", actionCommand }
                };

            ShowErrorWithAction(parameters);
        }

        public void ShowSuccess(string message)
        {
            var parameters =
                new NavigationParameters
                { { "message", message } };

            ShowSuccess(parameters);
        }

        public void Show<T>(NavigationParameters parameters = null, bool autohide = false)
            where T : UserControl
        {
            // The type's simple name is the navigation target, the same key Prism's
            // RegisterForNavigation uses by default.
            var args = new ShowDialogEventArgs(typeof(T).Name, parameters, autohide);
            EventAggregator.GetEvent<ShowDialogEvent>().Publish(args);
        }

        public void DismissDialog()
        {
            DialogVisibility.IsDialogVisible = false;
        }

        public void PreviousDialog()
        {
            // If the navigation service reports it cannot navigate to DialogRegion, the error is
            // logged and nothing goes back.
            if (!NavigationService.CanNavigateTo("DialogRegion"))
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    Resources.DialogService_RegionIsNotRegistered,
                    "DialogRegion");
                return;
            }

            NavigationService.GoBack("DialogRegion");
        }

        protected virtual void ShowError(NavigationParameters parameters)
        {
            Show<ErrorAlert>(parameters, true);
        }

        protected virtual void ShowSuccess(NavigationParameters parameters)
        {
            Show<SuccessAlert>(parameters, true);
        }

        protected virtual void ShowErrorWithAction(NavigationParameters parameters)
        {
            Show<ActionErrorAlert>(parameters, true);
        }

        private void Hide(int id)
        {
            // A timer from an older dialog stops here and leaves the newer dialog shown.
            if (_currentDialogId != id)
            {
                return;
            }

            DismissDialog();
        }

        private void OnShowDialogEvent(ShowDialogEventArgs args)
        {
            // The counter is raised before scheduling, so the timer captures this dialog's id.
            _currentDialogId++;

            if (args.Autohide)
            {
                ScheduleAutoHide(_currentDialogId);
            }

            NavigationService.Navigate(
                "DialogRegion",
                args.Name,
                args.Parameters);

            DialogVisibility.IsDialogVisible = true;
        }

        private void ScheduleAutoHide(int alertId)
        {
            // The continuation runs on the captured context, so Hide changes the id check and
            // visibility on the UI thread; FromCurrentSynchronizationContext throws if the calling
            // thread has no synchronization context.
            Task
                .Delay(AutoHideDelay)
                .ContinueWith(_ => Hide(alertId), TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
