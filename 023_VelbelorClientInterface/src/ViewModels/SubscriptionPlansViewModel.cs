/*
 * Shows a monthly and an annual subscription plan and sends the user to a purchase page. Plans are
 * picked from the subscription service's available products, both when the view is navigated to
 * and whenever the service reports a product change. While the view is active, a user-type change
 * to Premium sends the user back to the main view. Choosing a plan goes through the command, which
 * records analytics, opens the plan's URL, stores the purchase screen in settings and navigates to
 * the main view.
 */
namespace Velbelor.Client.Interface.ViewModels
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Input;
	using Velbelor.Client.Interface.ViewModels;
	using Velbelor.Client.Interface.Views;
	using Vpn.Client.Interface.Tracking;
	using Vpn.Client.Services.Subscription;
	using NLog;
	using Prism.Commands;
	using Prism.Regions;
	using Foundation.Common.Diagnostics;
	using Foundation.Common;
	using Vpn.Client.Interface.ViewModels;
	using System;
	using System.Globalization;

	internal sealed class SubscriptionPlansViewModel : ClientViewModelBase
	{
		private static readonly ILogger Logger;

		/// <summary>
		/// Created on first read of ProcessSubscriptionCommand and reused, so bindings always get
		/// the same command instance.
		/// </summary>
		private ICommand processSubscriptionCommand;

		private ProductInfo monthlyPlan;

		private ProductInfo annualPlan;

		private SubscriptionViewMode type;

		private Velbelor.Client.Interface.ViewModels.LinkingButtonViewModel linkingButtonViewModel;

		private Vpn.Client.Services.Subscription.IUserService userService;

		/// <summary>
		/// Filled in by Unity property injection after construction, so it is null inside the
		/// constructor.
		/// </summary>
		[Unity.Dependency]
		public Velbelor.Client.Interface.ViewModels.LinkingButtonViewModel LinkingButtonViewModel
		{
			get
			{
				return this.linkingButtonViewModel;
			}
			set
			{
				this.linkingButtonViewModel = value;
			}
		}

		public ICommand ProcessSubscriptionCommand
		{
			get
			{
				return this.processSubscriptionCommand ?? (this.processSubscriptionCommand = new DelegateCommand<UIEventDescription>(this.ProcessSubscription));
			}
		}

		public Vpn.Client.Services.Subscription.ProductInfo MonthlyPlan
		{
			get
			{
				return this.monthlyPlan;
			}
			set
			{
				this.SetProperty<Vpn.Client.Services.Subscription.ProductInfo>(ref this.monthlyPlan, value, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10112));
			}
		}

		public Vpn.Client.Services.Subscription.ProductInfo AnnualPlan
		{
			get
			{
				return this.annualPlan;
			}
			set
			{
				this.SetProperty<Vpn.Client.Services.Subscription.ProductInfo>(ref this.annualPlan, value, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10138));
			}
		}

		public SubscriptionViewMode Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.SetProperty<SubscriptionViewMode>(ref this.type, value, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10162));
			}
		}

		/// <summary>
		/// Injected by Unity like LinkingButtonViewModel; OnNavigatedTo and OnNavigatedFrom need it
		/// set before navigation.
		/// </summary>
		[Unity.Dependency]
		internal Vpn.Client.Services.Subscription.IUserService UserService
		{
			get
			{
				return this.userService;
			}
			set
			{
				this.userService = value;
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			// Subscribed once in Initialize rather than per navigation, so plan refreshes reach
			// this instance even while another view is shown.
			base.SubscriptionService.AvailableProductsChanged += new ValueEventHandler<IReadOnlyCollection<ProductInfo>>(this.HandleAvailableProductsChanged);
		}

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			PNGGACGHMLCJJDCEILGAOMAIKCLOLCBLHDFF.JAHMFCBCGAMDLCNANBNMKCPFBGBNFHNKEJLI.LHPGIMFIOKCHCNMICGNGMBJGLFNAGINEJFIG<NavigationContext>(navigationContext, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(3768));
			base.OnNavigatedTo(navigationContext);
			// A missing Notes parameter yields null, but a missing or non-enum mode parameter
			// makes the unboxing cast on the next line throw.
			base.Notes = (string)navigationContext.Parameters[OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(3806)];
			this.Type = (SubscriptionViewMode)navigationContext.Parameters[OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(6030)];
			base.TrackUIViewEvent(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10174), base.Notes);
			// Plans are filled at once from the products the service already holds. If
			// UpdateSubscriptionConfiguration later changes the product list, the change arrives
			// through HandleAvailableProductsChanged.
			this.UpdatePlans();
			base.SubscriptionService.UpdateSubscriptionConfiguration();
			// Paired with the removal in OnNavigatedFrom so user-type changes are handled only
			// while this view is shown. Removal works because delegates built from the same method
			// on the same instance compare equal.
			this.UserService.UserTypeChanged += new ValueEventHandler<UserType>(this.HandleUserTypeChanged);
		}

		public override void OnNavigatedFrom(NavigationContext navigationContext)
		{
			PNGGACGHMLCJJDCEILGAOMAIKCLOLCBLHDFF.JAHMFCBCGAMDLCNANBNMKCPFBGBNFHNKEJLI.LHPGIMFIOKCHCNMICGNGMBJGLFNAGINEJFIG<NavigationContext>(navigationContext, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(3768));
			base.OnNavigatedFrom(navigationContext);
			this.UserService.UserTypeChanged -= new ValueEventHandler<UserType>(this.HandleUserTypeChanged);
		}

		private void UpdatePlans()
		{
			// Only the first non-trial product of each duration is used, and the plan is null when
			// none match. For example, with a one-month trial followed by a one-month paid
			// product, MonthlyPlan is the paid one. Products of other lengths, such as 6 months,
			// are ignored.
			this.MonthlyPlan = base.SubscriptionService.AvailableProducts.FirstOrDefault((ProductInfo product) => product.DurationMonths == 1 && !product.IsOptionTrial);
			this.AnnualPlan = base.SubscriptionService.AvailableProducts.FirstOrDefault((ProductInfo product) => product.DurationMonths == 12 && !product.IsOptionTrial);
		}

		private void HandleUserTypeChanged(object sender, ValueEventArgs<UserType> e)
		{
			Logger.Trace<string, string, UserType>(CultureInfo.InvariantCulture, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(5470), OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10216), OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(5570), e.Value);
			// Only a change to Premium leaves this view; every other user type is just traced.
			if (e.Value == UserType.Premium)
			{
				Logger.Info(CultureInfo.InvariantCulture, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10262), OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10216));
				this.NavigateTo<Velbelor.Client.Interface.Views.MainView>("");
			}
		}

		private void HandleAvailableProductsChanged(object sender, ValueEventArgs<IReadOnlyCollection<ProductInfo>> e)
		{
			this.UpdatePlans();
		}

		/// <summary>
		/// Steps run in order: click tracking, a screen-view event tagged with the SKU, opening the
		/// browser, storing the purchase screen setting, then navigation to the main view. A
		/// Parameter that is not a Uri throws at the cast before the browser opens, but only after
		/// the click has been tracked.
		/// </summary>
		private void ProcessSubscription(UIEventDescription description)
		{
			this.TrackUIClickEvent(description);
			string sku = description.ProductSku;
			Uri url = (Uri)description.Parameter;
			base.AnalyticsService.ScreenView(string.Format(CultureInfo.InvariantCulture, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10392), new object[]
			{
				sku
			}));
			base.BrowserService.OpenUrl(url);
			// Stores the same value that OnNavigatedTo passes as the view name to
			// TrackUIViewEvent.
			base.SettingsService.PurchaseScreen.Value = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10174);
			this.NavigateTo<Velbelor.Client.Interface.Views.MainView>("");
		}

		public SubscriptionPlansViewModel()
		{
			KAMMKGDFPEKDGJOAIPMAODLCCDHFLNIJGEOJ.INCOHFKBFJJCCCJDAHALGLACNPNFBIDJCIDJ.OLMIBGGKIOJCAKHFGFFLGLBKKJNAPNJEEHIA();
		}

		static SubscriptionPlansViewModel()
		{
			KAMMKGDFPEKDGJOAIPMAODLCCDHFLNIJGEOJ.INCOHFKBFJJCCCJDAHALGLACNPNFBIDJCIDJ.OLMIBGGKIOJCAKHFGFFLGLBKKJNAPNJEEHIA();
			// The logger is bound to this class once and shared by all instances.
			SubscriptionPlansViewModel.Logger = NLog.LogManager.GetCurrentClassLogger();
		}
	}
}
