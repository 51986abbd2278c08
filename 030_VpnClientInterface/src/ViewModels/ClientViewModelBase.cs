using System.Windows.Input;
using Foundation.Common.Data;
using Foundation.Tracking;
using Prism.Commands;
using Prism.Regions;
using Unity;
using Vpn.Client.Common.Enums;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Infrastructure;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.Analytics;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Services.Browser;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.VirtualLocation;

namespace Vpn.Client.Interface.ViewModels {
	/// <summary>
	/// Base of the client's screen view models: the services every screen uses (injected by the
	/// container after construction, after which <see cref="Initialize"/> runs), ui_view and ui_click
	/// tracking, and navigation of the main region.
	/// </summary>
	public abstract class ClientViewModelBase : ViewModelBase {
		private string _notes;

		[Dependency]
		public IApplicationSettingsService SettingsService { get; set; }

		[Dependency]
		public ISubscriptionService SubscriptionService { get; set; }

		[Dependency]
		public IDialogService DialogService { get; set; }

		[Dependency]
		public IAnalyticsService AnalyticsService { get; set; }

		[Dependency]
		public IBrowserService BrowserService { get; set; }

		[Dependency]
		public IMetaEventTracker EventTracker { get; set; }

		[Dependency]
		public INavigationService NavigationService { get; set; }

		[Dependency]
		public IVirtualLocationService VirtualLocationService { get; set; }

		[Dependency]
		public IConnectionService ConnectionService { get; set; }

		/// <summary>
		/// Tracking notes of the screen: where the user came from.
		/// </summary>
		public string Notes {
			get => _notes;
			set => SetProperty(ref _notes, value);
		}

		public ICommand GoBackCommand => new DelegateCommand<UIEventDescription>(GoBack);

		public ICommand CloseCommand => new DelegateCommand<UIEventDescription>(Close);

		/// <summary>
		/// Runs once the container has set the services; overrides subscribe to them here.
		/// </summary>
		public virtual void Initialize() {
		}

		/// <summary>
		/// Called by the container once it has set the services. (The container would call an
		/// attributed virtual method once per override.)
		/// </summary>
		[InjectionMethod]
		internal void OnServicesInjected() {
			Initialize();
		}

		protected void TrackUIViewEvent(string placement, string notes) {
			var viewEvent = DataContract.Create<IUIViewEvent>();
			viewEvent.Placement = placement;
			viewEvent.Notes = notes;
			EventTracker.Track(viewEvent);
		}

		/// <summary>
		/// Tracks the click as a ui_click event; a command run without a description tracks nothing.
		/// </summary>
		protected void TrackUIClickEvent(UIEventDescription description) {
			if (description != null) {
				EventTracker.Track(description.CreateUIClickEvent());
			}
		}

		protected void NavigateTo<TView>(string notes) {
			NavigationService.NavigateTo<TView>(notes);
		}

		protected void NavigateTo<TView>(NavigationParameters parameters) {
			NavigationService.NavigateTo<TView>(parameters);
		}

		/// <summary>
		/// Tracks the click and returns the main region to the screen shown before.
		/// </summary>
		protected virtual void GoBack(UIEventDescription description) {
			TrackUIClickEvent(description);
			NavigationService.GoBack(ViewPath.BasePath);
		}

		/// <summary>
		/// Tracks the click and closes the dialog.
		/// </summary>
		protected virtual void Close(UIEventDescription description) {
			TrackUIClickEvent(description);
			DialogService.DismissDialog();
		}
	}
}
