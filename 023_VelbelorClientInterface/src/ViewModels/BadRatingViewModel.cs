/*
 * Records why a user gave a low connection rating. On navigation the view model reads the rating
 * and the previous page, then resets every reason flag. Checking the speed, stream or VPN reason
 * tracks a click event and at once leaves for the main view, where the rating dialog reopens as
 * finished with that reason. The free-text "other" reason waits for the finish command instead.
 * Tracking, dialogs and navigation come from base-class services.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using Vpn.Client.Infrastructure;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.Dialogs;

namespace Velbelor.Client.Interface.ViewModels
{
    internal sealed class BadRatingViewModel : ClientViewModelBase
    {
        private int _rating;
        private bool _isVpnIssue;
        private bool _isSpeedIssue;
        private bool _isStreamIssue;
        private bool _isOther;
        private string _otherText;

        public int Rating
        {
            get { return _rating; }
            set { SetProperty(ref _rating, value); }
        }

        public bool IsSpeedIssue
        {
            get { return _isSpeedIssue; }
            set
            {
                SetProperty(ref _isSpeedIssue, value);
                // Runs after SetProperty, so the flag just set is already true when ReportFeedback
                // checks the flags; unchecking passes false and tracks nothing.
                ReportFeedback(value);
            }
        }

        public bool IsStreamIssue
        {
            get { return _isStreamIssue; }
            set
            {
                SetProperty(ref _isStreamIssue, value);
                ReportFeedback(value);
            }
        }

        public bool IsVpnIssue
        {
            get { return _isVpnIssue; }
            set
            {
                SetProperty(ref _isVpnIssue, value);
                ReportFeedback(value);
            }
        }

        public bool IsOther
        {
            get { return _isOther; }
            set { SetProperty(ref _isOther, value); }
        }

        public string OtherText
        {
            get { return _otherText; }
            set { SetProperty(ref _otherText, value); }
        }

        /// <summary>
        /// A new DelegateCommand is built on each read of the property.
        /// </summary>
        public ICommand FinishCommand { get { return new DelegateCommand(FinishCommandExecution); } }

        public ICommand OtherCommand { get { return new DelegateCommand<UIEventDescription>(OtherCommand_OnExecution); } }

        public override void OnNavigatedTo(NavigationContext context)
        {
            Rating = context.Parameters.GetOrDefault<int>(nameof(Rating));
            // The previous page name becomes Notes and is sent with the view-shown event; the cast
            // needs the parameter to be a string.
            Notes = (string)context.Parameters[Constants.RateViewModelPreviousPageParameterName];
            TrackUIViewEvent("ViewShown", Notes);

            // These resets run after the view-shown event and pass false to ReportFeedback, so
            // they track nothing and open no dialog.
            IsVpnIssue = false;
            IsSpeedIssue = false;
            IsStreamIssue = false;
            IsOther = false;
            OtherText = string.Empty;
        }

        private void FinishCommandExecution()
        {
            // A blank or whitespace-only reason, such as "  ", shows an error and keeps the user
            // on this view.
            if (string.IsNullOrWhiteSpace(OtherText))
            {
                DialogService.ShowError(LocalizedResources.ConnectionRating_ReasonCouldNotBeEmpty);
                return;
            }

            ReportOtherFeedback();
        }

        private void OtherCommand_OnExecution(UIEventDescription eventDescription)
        {
            TrackUIClickEvent(eventDescription);
        }

        private void ReportFeedback(bool report)
        {
            if (!report)
            {
                return;
            }

            var eventDescription = new UIEventDescription
            {
                Action = "FindOutMoreButtonPressed",
                Placement = "ViewShown",
            };

            // The first true flag in this order names the reason. If VPN and speed are both true,
            // the notes are "VpnIssue".
            if (IsVpnIssue)
            {
                eventDescription.Notes = "VpnIssue";
            }
            else if (IsSpeedIssue)
            {
                eventDescription.Notes = "SpeedIssue";
            }
            else if (IsStreamIssue)
            {
                eventDescription.Notes = "StreamIssue";
            }
            else if (IsOther)
            {
                eventDescription.Notes = "OtherIssue";
            }

            TrackUIClickEvent(eventDescription);

            // If "other" is already checked, the chosen issue is still tracked but no dialog
            // opens, so the free text can still be finished through the finish command.
            if (IsOther)
            {
                return;
            }

            ShowFeedbackDialog(eventDescription.Notes);
        }

        private void ReportOtherFeedback()
        {
            var eventDescription = new UIEventDescription
            {
                Action = "FindOutMoreButtonPressed",
                Placement = "ViewShown",
                Notes = OtherText
            };

            TrackUIClickEvent(eventDescription);

            ShowFeedbackDialog(eventDescription.Notes);
        }

        private void ShowFeedbackDialog(string reason)
        {
            // Returns to the main view, passing the reason, before the rating dialog is shown.
            NavigationService.NavigateTo<MainView>(reason);

            var navigationParameters = new NavigationParameters
            {
                { Constants.RateViewModelPreviousPageParameterName, reason },
                { Constants.RateViewModelIsRatingFinishedParameterName, true },
                { nameof(Rating), Rating }
            };

            // The parameters mark the rating as finished and carry the reason and the original
            // rating back to the dialog.
            DialogService.Show<RatingDialog>(navigationParameters, false);
        }
    }
}
