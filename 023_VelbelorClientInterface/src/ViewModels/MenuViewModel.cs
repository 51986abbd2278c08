/*
 * Backs the menu screen by exposing commands that track the click, log a screen view where
 * relevant and navigate to the settings, about, contact or subscription views. It also mirrors the
 * current subscription's user type and device counts for binding. Initialize subscribes to
 * subscription changes so those three values stay current. OnNavigatedTo seeds them from the
 * current snapshot and may open the sign-in dialog.
 */
using System.Windows.Input;

using Prism.Regions;

using Prism.Commands;
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.Dialogs;

namespace Velbelor.Client.Interface.ViewModels
{
    using Velbelor.Client.Interface.ViewModels;

    using Foundation.Common;

    using Unity;

    using Vpn.Client.Interface.Tracking;
    using Vpn.Client.Interface.ViewModels;
    using Vpn.Client.Services.Subscription;

    internal sealed class MenuViewModel : ClientViewModelBase
    {
        #region Fields

        private UserType userType;
        private int linkedDevices;
        private int maxDevices;
        private LinkingButtonViewModel linkingButtonViewModel;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The Unity container sets this through the [Dependency] attribute after construction, so
        /// the value is not available in the constructor.
        /// </summary>
        [Dependency]
        public LinkingButtonViewModel LinkingButtonViewModel
        {
            get => this.linkingButtonViewModel;
            set => this.linkingButtonViewModel = value;
        }

        /// <summary>
        /// These getters build a new DelegateCommand on every read instead of caching one. Each
        /// wraps a private handler that receives the UIEventDescription passed as the command
        /// parameter.
        /// </summary>
        public ICommand GoPremiumCommand => new DelegateCommand<UIEventDescription>(this.GoPremium);
        public ICommand ShowContactUsCommand => new DelegateCommand<UIEventDescription>(this.ShowContactUs);

        public ICommand ShowSettingsCommand => new DelegateCommand<UIEventDescription>(this.ShowSettings);

        public ICommand ShowAboutCommand => new DelegateCommand<UIEventDescription>(this.ShowAbout);

        /// <summary>
        /// Each setter goes through SetProperty with the property's name, so views bound to these
        /// values get a change notification.
        /// </summary>
        public UserType UserType { get => userType; set => this.SetProperty(ref this.userType, value, nameof(this.UserType)); }

        public int LinkedDevices { get => linkedDevices; set => this.SetProperty(ref this.linkedDevices, value, nameof(this.LinkedDevices)); }

        public int MaxDevices { get => maxDevices; set => this.SetProperty(ref this.maxDevices, value, nameof(this.MaxDevices)); }

        #endregion Properties

        #region Methods

        public override void Initialize()
        {
            base.Initialize();

            // The handler keeps UserType, LinkedDevices and MaxDevices in step with every later
            // subscription change, even while the menu is not shown.
            this.SubscriptionService.SubscriptionInfoChanged += this.OnSubscriptionInfoChanged;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            Guard.ArgumentNotNull(navigationContext, "navigationContext");

            base.OnNavigatedTo(navigationContext);

            // The caller's placement is stored as Notes and sent with the view-tracking event on
            // the next line.
            this.Notes = (string)navigationContext.Parameters["PopupPlacement"];

            this.TrackUIViewEvent("PaymentPremium", this.Notes);

            // Reading the current snapshot here covers visits where no change event has fired
            // since Initialize.
            this.UserType = this.SubscriptionService.SubscriptionInfo.UserType;
            this.LinkedDevices = this.SubscriptionService.SubscriptionInfo.LinkedDevices;
            this.MaxDevices = this.SubscriptionService.SubscriptionInfo.MaxDevices;

            // ContainsKey is checked first, so a missing flag skips the dialog instead of reaching
            // the bool cast. The dialog opens only when the flag is true and the linking status is
            // NotLinked. For example, a true flag on an already linked device shows nothing.
            if (navigationContext.Parameters.ContainsKey("ShowSignInAfterPopup") &&
                (bool)navigationContext.Parameters["ShowSignInAfterPopup"] &&
                this.SettingsService.LinkingStatus.Value == Vpn.Client.Services.Linking.DeviceLinkingStatus.NotLinked)
                this.DialogService.Show<SignInDialog>(null, false);
        }

        protected override void GoBack(UIEventDescription description)
        {
            this.TrackUIClickEvent(description);

            // Returns to MainView with empty notes instead of the description's notes.
            this.NavigateTo<MainView>(string.Empty);
        }

        private void ShowSettings(UIEventDescription description)
        {
            // Track Screen View event
            this.AnalyticsService.ScreenView("Settings");

            // Track click.           
            this.TrackUIClickEvent(description);

            // The click's Notes are forwarded as the navigation notes for the target view.
            this.NavigateTo<SettingsView>(description.Notes);
        }

        private void ShowAbout(UIEventDescription description)
        {
            this.AnalyticsService.ScreenView("About");
            this.TrackUIClickEvent(description);

            this.NavigateTo<AboutView>(description.Notes);
        }

        private void GoPremium(UIEventDescription description)
        {
            // For a Premium user the click is ignored entirely: no tracking and no navigation.
            if (this.UserType == UserType.Premium)
                return;

            this.TrackUIClickEvent(description);

            // The subscription view receives the clicked control's Placement and a fixed General
            // source placement.
            var navParams = new NavigationParameters
                {
                    {"PopupPlacement", description.Placement},
                    {"SourcePlacement", SubscriptionView.PremiumPlacement.General}
                };

            this.NavigateTo<SubscriptionView>(navParams);
        }

        /// <summary>
        /// Copies the three values from the event payload so bound UI refreshes without a new
        /// navigation.
        /// </summary>
        private void OnSubscriptionInfoChanged(object sender, ValueEventArgs<Vpn.Client.Services.Subscription.SubscriptionInfo> e)
        {
            this.UserType = e.Value.UserType;
            this.LinkedDevices = e.Value.LinkedDevices;
            this.MaxDevices = e.Value.MaxDevices;
        }

        private void ShowContactUs(UIEventDescription description)
        {
            // Track Screen View event
            this.AnalyticsService.ScreenView("ContanctUs");

            // Track click.
            this.TrackUIClickEvent(description);

            // Follows the same order as ShowSettings: screen view, then click tracking, then
            // navigation with the click's Notes.
            this.NavigateTo<ContactUsView>(description.Notes);
        }

        #endregion Methods
    }
}
