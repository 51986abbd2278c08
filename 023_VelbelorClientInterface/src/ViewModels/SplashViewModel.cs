/*
 * Backs the splash screen. Each command records a click and an analytics screen view before
 * acting: one continues startup through the launch strategy, and two open fixed web pages in the
 * browser. The constructor starts a background query for privacy policy update information and
 * copies its effective date into EffectiveDate when the query completes, independent of
 * navigation. Navigating to the screen reads Notes, tracks the view under the prefixed splash id
 * and marks the privacy policy popup as shown.
 */
namespace Velbelor.Client.Interface.ViewModels
{
	using Velbelor.Client.Interface.LaunchStrategy;
	using Velbelor.Client.Interface.ViewModels.Dialogs;
	using Velbelor.Client.Interface.Views;
	using Velbelor.Client.Interface.Views.Dialogs;
	using Prism.Commands;
	using Vpn.Client.Interface.Events;
	using Vpn.Client.Interface.Extensions;
	using Vpn.Client.Interface.Tracking;
	using Vpn.Client.Interface.ViewModels;
	using Vpn.Client.Services.PrivacyPolicyUpdate;
	using System;
	using System.Windows.Input;

	internal sealed class SplashViewModel : ClientViewModelBase
	{
		/// <summary>
		/// Fixed page opened by PrivacyPolicyCommand.
		/// </summary>
		private static readonly Uri PermaspecUri = new Uri( "http://velbelor.co/hotspot-shield-free-vpn" );
		/// <summary>
		/// Fixed page opened by BlogCommand.
		/// </summary>
		private static readonly Uri SatelliteServersUri = new Uri( "http://calmedor/en/servers#extra" );

		/// <summary>
		/// Holds the default DateTimeOffset until the background query completes.
		/// </summary>
		private DateTimeOffset _effectiveDate;

		private readonly IApplicationLaunchStrategy _applicationLaunchStrategy;
		private readonly IPrivacyPolicyUpdateService _privacyPolicyUpdateService;

		public DateTimeOffset EffectiveDate
		{
			get => _effectiveDate;
			// Only InitializePrivacyPolicyUpdateInformation assigns it; SetProperty raises change
			// notification for bindings.
			private set => SetProperty( ref _effectiveDate, value );
		}

		public ICommand GotItCommand =>
			new DelegateCommand<UIEventDescription>( description =>
			{
				TrackUIClickEvent( description );

				AnalyticsService.ScreenView( AnalyticsScreenNames.GotIt );
				// Hands control to the launch strategy only after the click and screen view are
				// recorded.
				ApplicationLaunchStrategy.Execute();
			} );

		public ICommand PrivacyPolicyCommand =>
			new DelegateCommand<UIEventDescription>( description =>
			{
				TrackUIClickEvent( description );

				AnalyticsService.ScreenView( AnalyticsScreenNames.PrivacyPolicy );
				BrowserService.OpenUrl( PermaspecUri );
			} );

		public ICommand BlogCommand =>
			new DelegateCommand<UIEventDescription>( description =>
			{
				TrackUIClickEvent( description );

				AnalyticsService.ScreenView( AnalyticsScreenNames.Blog );
				BrowserService.OpenUrl( SatelliteServersUri );
			} );

		private IApplicationLaunchStrategy ApplicationLaunchStrategy => _applicationLaunchStrategy;
		private IPrivacyPolicyUpdateService PrivacyPolicyUpdateService => _privacyPolicyUpdateService;

		public SplashViewModel( IApplicationLaunchStrategy applicationLaunchStrategy, IPrivacyPolicyUpdateService privacyPolicyUpdateService )
		{
			// Both dependencies are checked before the background query starts, so the query
			// always runs against a non-null service.
			_applicationLaunchStrategy = applicationLaunchStrategy ?? throw new ArgumentNullException( nameof( applicationLaunchStrategy ) );
			_privacyPolicyUpdateService = privacyPolicyUpdateService ?? throw new ArgumentNullException( nameof( privacyPolicyUpdateService ) );

			// The task is discarded, so the constructor returns without waiting and EffectiveDate
			// can still be the default when the view first binds.
			_ = System.Threading.Tasks.Task.Run( () =>
			  {
				  return this.InitializePrivacyPolicyUpdateInformation();
			  } );
		}

		public override void OnNavigatedTo( Prism.Regions.NavigationContext navigationContext )
		{
			_ = navigationContext ?? throw new ArgumentNullException( nameof( navigationContext ) );

			base.OnNavigatedTo( navigationContext );

			// A missing value gives null; a non-string value throws.
			Notes = ( string ) navigationContext.Parameters[ ViewModelParameters.Notes ];

			// The tracked id is ScreenIdPrefix followed directly by the splash view name, with no
			// separator.
			TrackUIViewEvent( $"{ClientInterfaceConstants.ScreenIdPrefix}{PredefinedViewNames.Splash}", Notes );

			// Runs on every navigation to this screen, after the view has been tracked.
			PrivacyPolicyUpdateService.SetPrivacyPolicyPopupShown();
		}

		private async System.Threading.Tasks.Task InitializePrivacyPolicyUpdateInformation()
		{
			PrivacyPolicyUpdateInfo privacyPolicyUpdateInfo = await PrivacyPolicyUpdateService.QueryPrivacyPolicyUpdateInfo();
			// The setter raises a property change, so a binding that read the default value
			// earlier picks up the new date.
			EffectiveDate = privacyPolicyUpdateInfo.EffectiveDate;
		}
	}
}
