using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Velbelor.Client.Interface.CustomProtocol;
using Velbelor.Client.Interface.Trial;
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.Dialogs;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Diagnostics;
using Foundation.Common.Vpn;
using Foundation.Common.Web;
using Foundation.Rpc.Client;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Unity;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Events;
using Vpn.Client.Interface.Events.MainWindow;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.Tracking.VL;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Interface.ViewModels.Enums;
using Vpn.Client.Services.Bandwidth;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.NetworkAvailability;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.UserIP;
using Vpn.Client.Services.UserSettings;
using Vpn.Client.Services.VirtualLocation;
namespace Velbelor.Client.Interface.ViewModels
{
	internal sealed class MainViewModel : ClientViewModelBase, IDisposable
	{
		private static readonly NLog.ILogger Logger;

		private readonly SemaphoreSlim _connectSemaphore;

		private readonly SemaphoreSlim _disconnectSemaphore;

		private BandwidthLimitState _bandwidthLimitState;

		private long _consumedTraffic;

		private long _trafficLimit;

		private CharacterType _characterType;

		private ConnectButtonState _connectButtonState;

		private IBandwidthService _bandwidthService;

		private IDailyBandwidthService _dailyBandwidthService;

		private Timer _longConnectionTimer;

		private ConnectionState _state;

		private SubscriptionToken _mainWindowLoadedSubscription;

		private IUserService _userService;

		private ICountryNameResolver _countryNameResolver;

		private INetworkAvailabilityChecker _networkAvailabilityChecker;

		private ITrialController _trialController;

		private IUserIPInformationService _userIPInformationService;

		private IUserSettingsService _userSettingsService;

		/// <summary>
		/// True once consumption reaches the limit. For example, 500 of 500 counts as reached. With
		/// both at zero before any data arrives, this is also true.
		/// </summary>
		public bool IsLimitReached => ConsumedTraffic >= TrafficLimit;

		public long ConsumedTraffic
		{
			get
			{
				return _consumedTraffic;
			}
			set
			{
				SetProperty(ref _consumedTraffic, value, "ConsumedTraffic");
				// IsLimitReached is computed, so it needs its own change notice whenever either
				// input changes.
				RaisePropertyChanged("IsLimitReached");
			}
		}

		public long TrafficLimit
		{
			get
			{
				return _trafficLimit;
			}
			set
			{
				SetProperty(ref _trafficLimit, value, "TrafficLimit");
				RaisePropertyChanged("IsLimitReached");
			}
		}

		public BandwidthLimitState BandwidthLimitState
		{
			get
			{
				return _bandwidthLimitState;
			}
			set
			{
				SetProperty(ref _bandwidthLimitState, value, "BandwidthLimitState");
			}
		}

		[Unity.Dependency]
		internal IBandwidthService BandwidthService
		{
			get
			{
				return _bandwidthService;
			}
			set
			{
				_bandwidthService = value;
			}
		}

		[Unity.Dependency]
		internal IDailyBandwidthService DailyBandwidthService
		{
			get
			{
				return _dailyBandwidthService;
			}
			set
			{
				_dailyBandwidthService = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleBandwidthLimitStateChanged(object sender, ValueEventArgs<BandwidthLimitState> e)
		{
			Logger.Trace(CultureInfo.InvariantCulture, "Received event {0} from {1}. State: {2}", "BandwidthLimitStateChanged event", "IBandwidthService", e.Value);
			switch (e.Value)
			{
			case BandwidthLimitState.TimeExceeded:
				// A time-exceeded notice is shown only when the previous state was Exceeded. The
				// field still holds the old value here, because it is overwritten only after the
				// switch.
				if (BandwidthLimitState != BandwidthLimitState.Reached100Limit)
				{
					break;
				}
				base.DialogService.Show<BandwidthLimitDialog>(BandwidthLimitDialogParameters.Create(BandwidthLimitState.TimeExceeded), false);
				break;
			case BandwidthLimitState.Reached100Limit:
				base.DialogService.Show<BandwidthLimitDialog>(BandwidthLimitDialogParameters.Create(BandwidthLimitState.Reached100Limit), false);
				break;
			case BandwidthLimitState.TimeLimitApproaching:
				base.DialogService.Show<BandwidthLimitDialog>(BandwidthLimitDialogParameters.Create(BandwidthLimitState.TimeLimitApproaching), false);
				break;
			case BandwidthLimitState.TimeLimitWarning:
				base.DialogService.Show<BandwidthLimitDialog>(BandwidthLimitDialogParameters.Create(BandwidthLimitState.TimeLimitWarning), false);
				break;
			default:
				Logger.Warn(CultureInfo.InvariantCulture, "Unknown {0}: {1}", "BandwidthLimitState", e.Value);
				break;
			// Unknown is a valid state that needs no dialog. Only values outside the enum reach
			// the warning above.
			case BandwidthLimitState.Unknown:
				break;
			}
			// Stored after the dialogs so the checks above compare against the previous state.
			// Unknown and unrecognised values are stored too.
			BandwidthLimitState = e.Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleConsumedTrafficChanged(object sender, ValueEventArgs<long> e)
		{
			Logger.Trace(CultureInfo.InvariantCulture, "Received event {0} from {1}. State: {2}", "ConsumedTrafficChanged event", "IDailyBandwidthService", e.Value);
			ConsumedTraffic = e.Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleTrafficLimitChanged(object sender, ValueEventArgs<long> e)
		{
			Logger.Trace(CultureInfo.InvariantCulture, "Received event {0} from {1}. State: {2}", "TrafficLimitChanged event", "IDailyBandwidthService", e.Value);
			TrafficLimit = e.Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TryShowBandwidthDialogWhenConnected()
		{
			Logger.Trace("Trying to show band with connection");
			// Used after connecting, so a user who is already over the limit sees the dialog again
			// on each connection.
			if (BandwidthLimitState == BandwidthLimitState.Reached100Limit)
			{
				NavigationParameters navigationParameters = BandwidthLimitDialogParameters.Create(BandwidthLimitState.Reached100Limit);
				base.DialogService.Show<BandwidthLimitDialog>(navigationParameters, false);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public MainViewModel()
		{
			// Both semaphores have one slot, so at most one connect and one disconnect run at a
			// time. The two are independent, so a connect and a disconnect can overlap.
			_connectSemaphore = new SemaphoreSlim(1, 1);
			_disconnectSemaphore = new SemaphoreSlim(1, 1);
			// Subscribed in the constructor, before Initialize, so links are handled for the whole
			// lifetime of the instance. The subscription is undone in Dispose.
			UriHandler.UriArrived += HomeViewModel_UriArrived;
			InitLongConnectionTimer();
		}

		[Unity.Dependency]
		public IUserService UserService
		{
			get
			{
				return _userService;
			}
			set
			{
				_userService = value;
			}
		}

		public ConnectButtonState ConnectButtonState
		{
			get
			{
				return _connectButtonState;
			}
			set
			{
				SetProperty(ref _connectButtonState, value, "ConnectButtonState");
			}
		}

		public UserType UserType => UserService.UserType;

		public CharacterType CharacterType
		{
			get
			{
				return _characterType;
			}
			set
			{
				SetProperty(ref _characterType, value, "CharacterType");
			}
		}

		[Unity.Dependency]
		internal ICountryNameResolver CountryNameResolver
		{
			get
			{
				return _countryNameResolver;
			}
			set
			{
				_countryNameResolver = value;
			}
		}

		[Unity.Dependency]
		internal INetworkAvailabilityChecker NetworkAvailabilityChecker
		{
			get
			{
				return _networkAvailabilityChecker;
			}
			set
			{
				_networkAvailabilityChecker = value;
			}
		}

		[Unity.Dependency]
		internal ITrialController TrialController
		{
			get
			{
				return _trialController;
			}
			set
			{
				_trialController = value;
			}
		}

		[Unity.Dependency]
		internal IUserIPInformationService UserIPInformationService
		{
			get
			{
				return _userIPInformationService;
			}
			set
			{
				_userIPInformationService = value;
			}
		}

		[Unity.Dependency]
		internal IUserSettingsService UserSettingsService
		{
			get
			{
				return _userSettingsService;
			}
			set
			{
				_userSettingsService = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ConnectionService_StateChanged(object sender, ValueEventArgs<ConnectionState> e)
		{
			ConnectionState value = e.Value;
			// Kept for the timer callback, which reads this field instead of the service.
			_state = value;
			switch (value)
			{
			case ConnectionState.Disconnected:
				ConnectButtonState = ConnectButtonState.Disconnected;
				CharacterType = CharacterType.Disconnected;
				Connection_StateChanged_Disconnected();
				break;
			case ConnectionState.Connecting:
				ConnectButtonState = ConnectButtonState.Connecting;
				CharacterType = CharacterType.Connecting;
				Connection_StateChanged_Connecting();
				break;
			case ConnectionState.Connected:
				ConnectButtonState = ConnectButtonState.Connected;
				CharacterType = CharacterType.Connected;
				ShowNotificationMessage(LocalizedResources.ConnectionStatus_Connected);
				Connection_StateChanged_Connected();
				break;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Connection_StateChanged_Connected()
		{
			// The first-time flag is cleared only after a real connection succeeds, so the
			// first-time notice keeps appearing on window load until then.
			TryResetFirstTimeConnection();
			StopLongConnectionTimer();
			base.Notes = "Connect";
			if (TrialController.NeedToShow())
			{
				TrialController.Show("Connect");
			}
			TryShowBandwidthDialogWhenConnected();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Connection_StateChanged_Connecting()
		{
			ShowLongConnectionTimer();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Connection_StateChanged_Disconnected()
		{
			StopLongConnectionTimer();
			base.Notes = string.Empty;
			// The no-internet notice is added on disconnect only when the checker reports the
			// network as down.
			if (!NetworkAvailabilityChecker.IsNetworkAvailable)
			{
				ShowNotificationMessage(LocalizedResources.Connection_NoInternetConnection);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowLongConnectionTimer()
		{
			// Fires once, 5000 ms after connecting starts. A period of -1 disables repeats.
			_longConnectionTimer.Change(5000, -1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StopLongConnectionTimer()
		{
			// A due time of -1 disarms the timer without disposing it, so it can be re-armed on
			// the next connect.
			_longConnectionTimer.Change(-1, -1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowNotificationMessage(string message)
		{
			base.EventAggregator.GetEvent<NotificationMessageEvent>().Publish(message);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HomeViewModel_MainWindowLoaded()
		{
			// Shown on each main window load while the first-time flag is still set.
			if (base.SettingsService.FirstTimeConnection.Value)
			{
				ShowNotificationMessage(LocalizedResources.FirstTime_Message);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Initialize()
		{
			base.Initialize();
			_mainWindowLoadedSubscription = base.EventAggregator.GetEvent<MainWindowLoadedEvent>().Subscribe(HomeViewModel_MainWindowLoaded);
			base.VirtualLocationService.CurrentLocationChanged += VirtualLocationService_CurrentLocationChanged;
			base.ConnectionService.StateChanged += ConnectionService_StateChanged;
			UserService.SignedInChanged += HandleSignedInChanged;
			UserService.UserTypeChanged += HandleUserTypeChanged;
			base.SubscriptionService.SubscriptionInfoChanged += SubscriptionService_SubscriptionInfoChanged;
			BandwidthService.BandwidthLimitStateChanged += HandleBandwidthLimitStateChanged;
			DailyBandwidthService.ConsumedChanged += HandleConsumedTrafficChanged;
			DailyBandwidthService.TrafficLimitChanged += HandleTrafficLimitChanged;
			// The current values are read after subscribing, so a change raised between the two
			// steps is not missed. A change in that window may be applied twice, which is
			// harmless.
			ConsumedTraffic = DailyBandwidthService.Consumed;
			TrafficLimit = DailyBandwidthService.TrafficLimit;
			BandwidthLimitState = BandwidthService.BandwidthLimitState;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);
			RaisePropertyChanged("UserType");
			// Notes is read from the navigation parameters as a string. A missing key leaves it
			// null.
			base.Notes = (string)navigationContext.Parameters["Notes"];
			TrackUIViewEvent("HomePage", base.Notes);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SubscriptionService_SubscriptionInfoChanged(object sender, SubscriptionChangedEventArgs e)
		{
			// Jumps to the subscription screen only when the same user drops to Free. A user
			// switch, or a move to Paid, does not navigate.
			if (!e.IsUserChanged && e.IsUserTypeChanged && e.Value.UserType == UserType.Free)
			{
				NavigationParameters parameters = new NavigationParameters
				{
					{ "Notes", "PublicServiceAnnouncement" },
					{
						"Source",
						SubscriptionViewModel.Source.General
					}
				};
				NavigateTo<SubscriptionView>(parameters);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async void HomeViewModel_UriArrived(object sender, ValueEventArgs<Uri> e)
		{
			Uri uri = e.Value;
			// Only this app's own scheme is handled. Any other link, or an unknown host, is
			// ignored without activating the window.
			if (!string.Equals(uri.Scheme, "velbelor", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			if (string.Equals(uri.Host, "Activate", StringComparison.OrdinalIgnoreCase))
			{
				base.EventAggregator.GetEvent<ShowAndActivateMainWindowEvent>().Publish();
				return;
			}
			if (!string.Equals(uri.Host, "PurchaseCompleted", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			// The user type is captured before the refresh. Comparing it with the refreshed value
			// detects a Free to Paid change caused by this purchase.
			UserType userType = UserType;
			await base.SubscriptionService.UpdateSubscriptionInfo();
			string text = base.SettingsService.PurchaseScreen.Value;
			// The purchase event is tracked only on that transition, and only when a purchase
			// screen was recorded. That screen name becomes the event's placement.
			if (userType == UserType.Free && UserType == UserType.Paid && !string.IsNullOrEmpty(text))
			{
				NameValueCollection nameValueCollection = UrlUtility.ParseQueryString(uri.Query);
				if (string.Equals(nameValueCollection["status"], "paid", StringComparison.OrdinalIgnoreCase))
				{
					string value = nameValueCollection["transactionID"];
					string value2 = nameValueCollection["productID"];
					IPurchaseSuccessfulEvent purchaseSuccessfulEvent = DataContract.Create<IPurchaseSuccessfulEvent>();
					purchaseSuccessfulEvent.Placement = text;
					purchaseSuccessfulEvent.Source = "Stripe";
					purchaseSuccessfulEvent.TransactionId = value;
					purchaseSuccessfulEvent.Sku = value2;
					IPurchaseSuccessfulEvent data = purchaseSuccessfulEvent;
					base.EventTracker.Track(data);
				}
			}
			// The recorded purchase screen is cleared on every PurchaseCompleted link, whether or
			// not an event was tracked, so a later link cannot reuse it.
			base.SettingsService.PurchaseScreen.Value = string.Empty;
			base.EventAggregator.GetEvent<ShowAndActivateMainWindowEvent>().Publish();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitLongConnectionTimer()
		{
			_longConnectionTimer = new Timer(delegate
			{
				// The callback runs on a thread-pool thread. It checks the last seen state, so a
				// timer that was already queued when the connection completed shows nothing.
				if (_state == ConnectionState.Connecting)
				{
					ShowNotificationMessage(LocalizedResources.Connection_TryingToConnect);
				}
			}, null, -1, -1);
		}

		/// <summary>
		/// Each read builds a new command object. Bindings usually read it once.
		/// </summary>
		public ICommand ConnectCommand
		{
			get
			{
				return new DelegateCommand<UIEventDescription>(Connect_Clicked);
			}
		}

		public ICommand SelectVirtualLocationCommand
		{
			get
			{
				return new DelegateCommand<UIEventDescription>(SelectVirtualLocation_Clicked);
			}
		}

		public ICommand ShowPrivacyPolicyCommand
		{
			get
			{
				return new DelegateCommand(PrivacyPolicy_Clicked);
			}
		}

		public ICommand ShowMenuCommand
		{
			get
			{
				return new DelegateCommand<UIEventDescription>(Settings_Clicked);
			}
		}

		public ICommand ShowSubscriptionCommand
		{
			get
			{
				return new DelegateCommand<UIEventDescription>(Subscription_Clicked);
			}
		}

		public ICommand ShowTermsOfServiceCommand
		{
			get
			{
				return new DelegateCommand(TermsOfService_Clicked);
			}
		}

		/// <summary>
		/// An empty string stands for no current location.
		/// </summary>
		public string CurrentVirtualLocationCode => base.VirtualLocationService.CurrentLocation?.Code ?? "";

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async void Connect_Clicked(UIEventDescription description)
		{
			TrackUIClickEvent(description);
			switch (ConnectButtonState)
			{
			// Pressing the button while connecting cancels the attempt. No rating dialog or
			// disconnected notice follows.
			case ConnectButtonState.Connecting:
				await Disconnect();
				break;
			case ConnectButtonState.Disconnected:
				await Connect();
				break;
			case ConnectButtonState.Connected:
				// The rating dialog and the notice appear only after a confirmed user disconnect
				// of a live tunnel.
				if (await Disconnect())
				{
					NavigationParameters navigationParameters = new NavigationParameters();
					navigationParameters.Add("Notes", description.Action);
					NavigationParameters parameters = navigationParameters;
					base.DialogService.Show<RatingDialog>(parameters, false);
					ShowNotificationMessage(LocalizedResources.ConnectionStatus_Disconnected);
				}
				break;
			default:
				// Guards against new enum values that the button has no action for.
				throw new NotSupportedException(string.Format("Unsupported connect button state: {0}", ConnectButtonState));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async Task Connect()
		{
			// WaitAsync(0) does not queue. If a connect is already running, a second click or a
			// location change returns at once instead of starting another connect behind it.
			if (!await _connectSemaphore.WaitAsync(0))
			{
				return;
			}
			try
			{
				base.AnalyticsService.ScreenView("Connect");
				try
				{
					// With no chosen location, the default location is used.
					await base.ConnectionService.ConnectAsync(base.VirtualLocationService.CurrentLocation ?? VpnLocation.Default, "HomeView");
				}
				catch (ServiceUnavailableException)
				{
					Logger.Error(CultureInfo.InvariantCulture, "Failed to connect: {0} is unavailable", "IConnectionService");
					ShowNotificationMessage(LocalizedResources.Connection_ServiceConnectionFailure);
				}
				catch (ServiceCommunicationException)
				{
					Logger.Error(CultureInfo.InvariantCulture, "Failed to connect: communication with {0} failed. {1}", "IConnectionService", "The application needs to be repaired");
					ShowNotificationMessage(LocalizedResources.Connection_RepairApp);
				}
			}
			finally
			{
				_connectSemaphore.Release();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TryResetFirstTimeConnection()
		{
			try
			{
				if (base.SettingsService.FirstTimeConnection.Value)
				{
					base.SettingsService.FirstTimeConnection.Value = false;
				}
			}
			catch (DataAccessException exception)
			{
				Logger.Error(exception, "Failed to reset {0}", "FirstTimeConnection");
			}
			catch (Exception exception2)
			{
				Logger.Error(exception2, "Unexpected error while resetting {0}", "FirstTimeConnection");
				ExceptionPolicy.ReportException(exception2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async Task<bool> Disconnect()
		{
			// Same non-blocking gate as Connect. A disconnect that is already running makes this
			// call return false, so the caller treats it as "not disconnected" and shows no rating
			// dialog.
			if (!await _disconnectSemaphore.WaitAsync(0))
			{
				return false;
			}
			try
			{
				// The screen name is picked from the service state as it is now. A disconnect
				// issued while still connecting is reported as a cancelled connect.
				base.AnalyticsService.ScreenView(base.ConnectionService.State == ConnectionState.Connected ? "Disconnect" : "CancelConnect");
				StopLongConnectionTimer();
				// A false result means the service reported failure, not that another disconnect
				// was in progress. Both cases return false from this method.
				bool disconnected = await base.ConnectionService.DisconnectAsync("HomeView");
				if (!disconnected)
				{
					ShowNotificationMessage(LocalizedResources.Connection_RepairApp);
					Logger.Error("Failed to disconnect");
				}
				return disconnected;
			}
			finally
			{
				_disconnectSemaphore.Release();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SelectVirtualLocation_Clicked(UIEventDescription eventDescription)
		{
			base.AnalyticsService.ScreenView("ConnectBandwidthDialogClosed");
			TrackUIClickEvent(eventDescription);
			ISelectVirtualLocation data = DataContract.Create<ISelectVirtualLocation>();
			base.EventTracker.Track(data);
			base.NavigateTo<SelectVirtualLocationView>(eventDescription.Action);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Settings_Clicked(UIEventDescription eventDescription)
		{
			base.AnalyticsService.ScreenView("SettingsView");
			TrackUIClickEvent(eventDescription);
			base.NavigateTo<MenuView>(eventDescription.Action);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PrivacyPolicy_Clicked()
		{
			base.AnalyticsService.ScreenView("HomePrivacyPolicy");
			base.BrowserService.OpenUrl(new Uri("https://vpn.example/privacy-policy"));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Subscription_Clicked(UIEventDescription eventDescription)
		{
			base.AnalyticsService.ScreenView("Open_subscription");
			TrackUIClickEvent(eventDescription);
			NavigationParameters parameters = new NavigationParameters
			{
				{ "Notes", eventDescription.Placement },
				{
					"Source",
					SubscriptionViewModel.Source.Bandwidth
				}
			};
			base.NavigateTo<SubscriptionView>(parameters);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TermsOfService_Clicked()
		{
			base.AnalyticsService.ScreenView("HomeTermsOfService");
			base.BrowserService.OpenUrl(new Uri("https://vpn.example/terms-of-service"));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async void VirtualLocationService_CurrentLocationChanged(object sender, ValueEventArgs<VpnLocation> e)
		{
			RaisePropertyChanged("CurrentVirtualLocationCode");
			// A location change only reconnects a tunnel that is up or coming up. When
			// disconnected, it just refreshes the shown location code. Disconnect is awaited
			// before Connect, so the new tunnel starts after the old one is torn down. Connect
			// reads CurrentLocation again and so picks up the new location.
			if (base.ConnectionService.State == ConnectionState.Connecting || base.ConnectionService.State == ConnectionState.Connected)
			{
				// The result is ignored. If the disconnect gate is busy, Connect still runs and
				// its own gate decides whether it starts.
				await Disconnect();
				await Connect();
			}
		}

		/// <summary>
		/// Detaches every handler attached in Initialize so the services stop holding this
		/// instance. The timer and the semaphores are disposed after the handlers are gone.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			base.VirtualLocationService.CurrentLocationChanged -= VirtualLocationService_CurrentLocationChanged;
			base.ConnectionService.StateChanged -= ConnectionService_StateChanged;
			UserService.SignedInChanged -= HandleSignedInChanged;
			UserService.UserTypeChanged -= HandleUserTypeChanged;
			base.SubscriptionService.SubscriptionInfoChanged -= SubscriptionService_SubscriptionInfoChanged;
			BandwidthService.BandwidthLimitStateChanged -= HandleBandwidthLimitStateChanged;
			DailyBandwidthService.ConsumedChanged -= HandleConsumedTrafficChanged;
			DailyBandwidthService.TrafficLimitChanged -= HandleTrafficLimitChanged;
			_mainWindowLoadedSubscription?.Dispose();
			_longConnectionTimer?.Dispose();
			_connectSemaphore.Dispose();
			_disconnectSemaphore.Dispose();
			UriHandler.UriArrived -= HomeViewModel_UriArrived;
			UriHandler.Unregister();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleSignedInChanged(object sender, ValueEventArgs<bool> e)
		{
			bool value = e.Value;
			Logger.Trace(CultureInfo.InvariantCulture, "Received event {0} from {1}. State: {2}", "SignedInChanged event", "IAccountService", value);
			if (value)
			{
				base.DialogService.ShowSuccess(LocalizedResources.SignIn_SignedIn);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleUserTypeChanged(object sender, ValueEventArgs<UserType> e)
		{
			RaisePropertyChanged("UserType");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static MainViewModel()
		{
			Logger = NLog.LogManager.GetCurrentClassLogger();
		}
	}
}
