/*
 * Drives the second welcome screen, which offers a trial product. When the screen is navigated to,
 * and whenever the subscription service reports a new product list, the trial option's id and web
 * link are copied into TrialSku and TrialUrl. Starting the trial opens that link, records this
 * screen as the purchase screen and runs the injected launch strategy. Declining opens the opt-in
 * dialog with the Notes text, and closing publishes the application exit event. The
 * products-changed handler is attached only once Initialize runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Foundation.Common;
using NLog;
using Prism.Commands;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Interface.Events;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Velbelor.Client.Interface.Views.Dialogs;
using Velbelor.Client.Interface.LaunchStrategy;
using Unity;

namespace Velbelor.Client.Interface.ViewModels
{
	internal sealed class SecondWelcomeViewModel : ClientViewModelBase
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		private string _trialSku;
		private Uri _trialUrl;

		private IApplicationLaunchStrategy _applicationLaunchStrategy;

		public string TrialSku
		{
			get => _trialSku;
			set => SetProperty( ref _trialSku, value, nameof( TrialSku ) );
		}

		public ICommand StartTrialCommand
		{
			// Each read builds a new command; its parameter is the click description passed on to
			// TrackUIClickEvent.
			get { return new DelegateCommand<UIEventDescription>( OnStartTrial ); }
		}

		public ICommand DeclineOfferCommand
		{
			get { return new DelegateCommand<UIEventDescription>( OnDeclineOffer ); }
		}

		/// <summary>
		/// Filled by Unity property injection rather than the constructor, so OnStartTrial depends
		/// on the container having set it.
		/// </summary>
		[Dependency]
		internal IApplicationLaunchStrategy ApplicationLaunchStrategy
		{
			get => _applicationLaunchStrategy;
			set => _applicationLaunchStrategy = value;
		}

		/// <summary>
		/// Private but still raises change notification; only OnStartTrial reads it.
		/// </summary>
		private Uri TrialUrl
		{
			get => _trialUrl;
			set => SetProperty( ref _trialUrl, value, nameof( TrialUrl ) );
		}

		public override void Initialize()
		{
			base.Initialize();
			// Later product list changes reach UpdateTrialSku through this handler.
			SubscriptionService.AvailableProductsChanged += OnAvailableProductsChanged;
		}

		public override void OnNavigatedTo( Prism.Regions.NavigationContext navigationContext )
		{
			base.OnNavigatedTo( navigationContext );

			// Reads the current list at once, so the SKU is set even if no change event has fired
			// since subscribing.
			var products = SubscriptionService.AvailableProducts;
			UpdateTrialSku( products );

			// A direct cast turns a missing value into null but throws on a non-string; Notes is
			// reused for view tracking and passed to the opt-in dialog.
			Notes = ( string ) navigationContext.Parameters[ ViewModelParameters.Notes ];

			TrackUIViewEvent( PredefinedViewNames.SecondSplash, Notes );
		}

		protected override void Close( UIEventDescription description )
		{
			Logger.Trace( CultureInfo.InvariantCulture, "{0}: Close", nameof( SecondWelcomeViewModel ) );
			AnalyticsService.ScreenView( AnalyticsScreenNames.CloseApplication );

			TrackUIClickEvent( description );
			// Published after the click is tracked, so the tracking call runs before the exit
			// event.
			EventAggregator.GetEvent<ApplicationExitEvent>().Publish();
		}

		private void OnAvailableProductsChanged( object sender, ValueEventArgs<IReadOnlyCollection<ProductInfo>> e )
		{
			UpdateTrialSku( e.Value );
		}


		/// <summary>
		/// A null list throws; otherwise the first product flagged as trial wins, e.g. for monthly,
		/// trial A and trial B, the SKU and link come from trial A.
		/// </summary>
		private void UpdateTrialSku( IReadOnlyCollection<ProductInfo> products )
		{
			_ = products ?? throw new ArgumentNullException( nameof( products ) );

			var trialProductInfo = products.FirstOrDefault( x => x.IsOptionTrial );
			TrialSku = trialProductInfo.Id;
			TrialUrl = trialProductInfo.LinkToWeb;
		}

		private void OnStartTrial( UIEventDescription description )
		{
			AnalyticsService.ScreenView( AnalyticsScreenNames.StartTrial );
			BrowserService.OpenUrl( TrialUrl );
			// Stored before the launch strategy runs, so the purchase screen value is already set
			// when it executes.
			SettingsService.PurchaseScreen.Value = PredefinedViewNames.SecondSplash;

			TrackUIClickEvent( description );
			ApplicationLaunchStrategy.Execute();
		}

		private void OnDeclineOffer( UIEventDescription description )
		{
			AnalyticsService.ScreenView( AnalyticsScreenNames.DeclineOffer );
			TrackUIClickEvent( description );
			DialogService.Show<SecondOptinDialog>( new Prism.Regions.NavigationParameters { { Vpn.Client.Interface.Common.NavigationConstants.Text, Notes } } );
		}
	}
}
