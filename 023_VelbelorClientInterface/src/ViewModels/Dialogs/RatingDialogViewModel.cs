namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Windows.Input;
	using System.Windows.Threading;

	using Prism.Commands;
	using Prism.Regions;

	using Vpn.Client.Interface.Extensions;
	using Vpn.Client.Interface.Tracking;
	using Vpn.Client.Interface.ViewModels.Common;
	using Vpn.Client.Services.Connection;

	/// <summary>
	/// Rating panel for a poor connection: auto-hides after 5 seconds unless hovered, thanks
	/// ratings above 3 for 2 seconds, and routes 1 to 3 to a follow-up view.
	/// </summary>
	internal sealed class RatingDialogViewModel : ControlViewModel
	{
		private readonly DispatcherTimer _smileyTimer;

		private readonly DispatcherTimer _thanksTimer;

		private bool _isRatingVisible;

		private bool _showThanks;

		private int _rating;

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			ConnectionService.StateChanged += OnConnectionStateChanged;

			Notes = (string)navigationContext.Parameters[nameof(Notes)];

			Rating = navigationContext.Parameters.GetOrDefault<int>(nameof(Rating));

			IsThanksVisible = navigationContext.Parameters.GetOrDefault<bool>(nameof(IsThanksVisible));

			// Arriving already in the thanks state skips the rating prompt and only runs the
			// 2-second thanks timer.
			if (IsThanksVisible)
			{
				TrackUIViewEvent(EventActions.ConnectionRatingThanks, Notes);
				_thanksTimer.Start();
				return;
			}

			TrackUIViewEvent(EventActions.ConnectionBadRating, Notes);

			ShowRating();
		}

		public override void OnNavigatedFrom(NavigationContext navigationContext)
		{
			base.OnNavigatedFrom(navigationContext);

			// Unsubscribe mirrors the subscription in OnNavigatedTo so a hidden panel no longer
			// reacts to state changes.
			ConnectionService.StateChanged -= OnConnectionStateChanged;

			ResetVisibility();
		}

		public ICommand MouseEnterCommand =>
			new DelegateCommand(() =>
			{
				// Hovering pauses the auto-hide countdown while the rating prompt is up.
				if (IsRatingVisible && _smileyTimer.IsEnabled)
				{
					_smileyTimer.Stop();
				}
			});

		public ICommand MouseLeaveCommand
		{
			get
			{
				return new DelegateCommand(() =>
				{
					if (!IsRatingVisible) return;
					// Leaving restarts the full 5-second interval rather than resuming the
					// remaining time.
					if (!_smileyTimer.IsEnabled)
					{
						_smileyTimer.Start();
					}
				});
			}
		}

		public ICommand CloseRatingDialogCommand =>
			new DelegateCommand(() =>
			{
				var eventDescription = new UIEventDescription
				{
					Action = EventActions.Dismiss,
					Placement = IsThanksVisible ? EventPlacements.ConnectionRatingThanks : EventPlacements.ConnectionBadRating
				};
				TrackUIClickEvent(eventDescription);

				CloseRating();
			});

		public ICommand SubmitRatingCommand =>
			new DelegateCommand<int?>(rating =>
			{
				// A null parameter means no star was bound, so nothing is tracked or changed.
				if (rating == null) return;

				var eventDescription = new UIEventDescription
				{
					Action = EventActions.Rate,
					Placement = EventPlacements.ConnectionBadRating,
					Notes = $"[Rating:{rating}]"
				};

				TrackUIClickEvent(eventDescription);

				Rating = rating.Value;

				// Ratings 4 and 5 get thanks; 1 to 3 open the follow-up view; 0 or below is
				// tracked but otherwise ignored.
				if (rating > 3)
				{
					IsThanksVisible = true;
					TrackUIViewEvent(EventActions.Hide, Notes);
					TrackUIViewEvent(EventActions.ConnectionRatingThanks, Notes);
					// Hide is logged before the thanks view so the event sequence matches the
					// visible switch.
					_thanksTimer?.Start();
				}
				else if (rating > 0)
				{
					var parameters = new NavigationParameters
					{
						{nameof(Notes), eventDescription.Action},
						{nameof(Rating), rating}
					};

					NavigateTo<Views.BadRatingView>(parameters);
					DismissRating();
				}
			});

		public bool IsRatingVisible
		{
			get => _isRatingVisible;

			set => SetProperty(ref _isRatingVisible, value);
		}

		public bool IsThanksVisible
		{
			get => _showThanks;

			set => SetProperty(ref _showThanks, value);
		}

		public int Rating
		{
			get => _rating;

			set => SetProperty(ref _rating, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RatingDialogViewModel()
		{
			_smileyTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
			_thanksTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

			_isRatingVisible = true;

			_smileyTimer.Tick += OnSmileyTimerTick;
			_thanksTimer.Tick += OnThanksTimerTick;
		}

		private void OnSmileyTimerTick(object sender, EventArgs e)
		{
			// Once thanks is showing, the thanks timer owns dismissal, so the smiley tick must not
			// close it.
			if (IsThanksVisible)
				return;

			CloseRating();
		}

		private void OnThanksTimerTick(object sender, EventArgs e)
		{
			DismissRating();
		}

		private void OnConnectionStateChanged(object sender, Foundation.Common.ValueEventArgs<ConnectionState> e)
		{
			// Any state other than Disconnected makes a bad-connection rating irrelevant, so the
			// panel closes.
			if (e.Value != ConnectionState.Disconnected)
				DismissRating();
		}

		private void CloseRating()
		{
			TrackUIViewEvent(EventActions.Hide, Notes);

			DismissRating();
		}

		private void ShowRating()
		{
			ResetVisibility();

			_smileyTimer.Start();
		}

		private void DismissRating()
		{
			IsRatingVisible = false;

			// Clearing the rating resets the selected stars for the next showing.
			Rating = 0;

			_smileyTimer.Stop();

			_thanksTimer.Stop();
		}

		private void ResetVisibility()
		{
			IsRatingVisible = true;

			IsThanksVisible = false;
		}
	}
}
