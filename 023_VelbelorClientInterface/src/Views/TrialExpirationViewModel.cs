/*
 * Runs the trial-expired screen. It shows a carousel of five localized messages that moves forward
 * by itself every two seconds, and it offers commands to skip, start a trial, sign in, step
 * through the carousel or finish. Initialize subscribes to changes in the product list.
 * OnNavigatedTo then tracks the view and resets the carousel to its first item, which starts the
 * timer. It also reads the current products so that the trial SKU and URL are set before the
 * start-trial command opens that URL. Each command logs an analytics screen view and a UI click
 * before acting.
 */
namespace Velbelor.Client.Interface.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Velbelor.Client.Interface.LaunchStrategy;
    using Velbelor.Client.Interface.Trial;
    using Velbelor.Client.Interface.ViewModels;

    using Foundation.Common;

    using Prism.Commands;
    using Prism.Regions;

    using Unity;

    using Vpn.Client.Interface.Tracking;

    /// <summary>
    /// The TrialExpirationViewModel class.
    /// </summary>
    internal sealed class TrialExpirationViewModel : Vpn.Client.Interface.ViewModels.ClientViewModelBase
    {
        /// <summary>
        /// Created stopped; only the SelectedIndex setter starts it, so the carousel advances only
        /// while the index is below the last item.
        /// </summary>
        private readonly DispatcherTimer _timer;
        private List<string> _items;
        private int _selectedIndex;
        private string _trialSku;
        private Uri _trialUrl;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrialExpirationViewModel"/> class.
        /// </summary>
        public TrialExpirationViewModel()
        {
            // -1 means nothing is selected until navigation sets index 0; at -1 both IsFirst and
            // IsLast are false.
            _selectedIndex = -1;
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            _timer.Tick += TimerTick;
            _timer.Stop();

            // Items must hold its five entries before SelectedIndex is ever assigned, because the
            // setter and IsLast read Items.Count; the last valid index is 4.
            Items = new List<string>
            {
                Localization.TrialExpirationView_DeepCleaning,
                Localization.TrialExpirationView_HighestQuality,
                Localization.TrialExpirationView_DesignedTogether,
                Localization.TrialExpirationView_5Stars,
                Localization.TrialExpirationView_NabatKeepsPromise
            };
        }

        #region Properties

        /// <summary>
        /// Gets the skip trial command.
        /// </summary>
        public ICommand SkipCommand => new DelegateCommand<UIEventDescription>(OnSkipCommand);

        /// <summary>
        /// Gets the start trial command.
        /// </summary>
        public ICommand StartTrialCommand => new DelegateCommand<UIEventDescription>(OnStartTrialCommand);

        /// <summary>
        /// Gets the sign in command.
        /// </summary>
        public ICommand SignInCommand => new DelegateCommand<UIEventDescription>(OnSignInCommand);

        /// <summary>
        /// Gets the previous command.
        /// </summary>
        public ICommand PreviousCommand => new DelegateCommand<UIEventDescription>(Previous);

        /// <summary>
        /// Gets the next command.
        /// </summary>
        public ICommand NextCommand => new DelegateCommand<UIEventDescription>(Next);

        /// <summary>
        /// Gets the done command.
        /// </summary>
        public ICommand DoneCommand => new DelegateCommand<UIEventDescription>(Done);

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        public List<string> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        /// <summary>
        /// Gets or sets the selected index.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }

            set
            {
                // IsFirst and IsLast are derived from this index, so their change notifications
                // are raised by hand after the index is stored.
                SetProperty(ref _selectedIndex, value);
                RaisePropertyChanged("IsFirst");
                RaisePropertyChanged("IsLast");
                // Stopping and restarting resets the two-second countdown on every assignment,
                // even when the value is unchanged, so a manual Previous or Next gets a full
                // interval. At index 4 of 5 the timer stays stopped and the carousel rests on the
                // last item.
                _timer.Stop();
                if (SelectedIndex < Items.Count - 1)
                {
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selected item is first one.
        /// </summary>
        public bool IsFirst
        {
            get { return SelectedIndex == 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the selected item is last one.
        /// </summary>
        public bool IsLast
        {
            get { return SelectedIndex == Items.Count - 1; }
        }

        /// <summary>
        /// Gets or sets the application launch strategy.
        /// </summary>
        [Dependency]
        internal IApplicationLaunchStrategy ApplicationLaunchStrategy { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ITrialController"/>.
        /// </summary>
        [Dependency]
        internal ITrialController TrialController { get; set; }

        /// <summary>
        /// Gets or sets the trial SKU.
        /// </summary>
        public string TrialSku
        {
            get { return _trialSku; }
            set { SetProperty(ref _trialSku, value); }
        }

        /// <summary>
        /// Private, but still set through SetProperty, so it raises change notifications like the
        /// public properties.
        /// </summary>
        private Uri TrialUrl
        {
            get { return _trialUrl; }
            set { SetProperty(ref _trialUrl, value); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Later catalog updates go through the event overload, so TrialSku and TrialUrl follow
            // changes in the product list.
            SubscriptionService.AvailableProductsChanged += OnAvailableProductsChanged;
        }

        /// <summary>
        /// Called when this view was navigated to.
        /// </summary>
        /// <param name="navgiationContext">The <see cref="NavigationContext"/>.</param>
        public override void OnNavigatedTo(NavigationContext navgiationContext)
        {
            Guard.ArgumentNotNull(navgiationContext, "navgiationContext");
            base.OnNavigatedTo(navgiationContext);

            // Notes arrives from the previous view as a navigation parameter and is passed on
            // again in OnNavigatedFrom.
            Notes = (string)navgiationContext.Parameters[CommonParameters.NotesName];

            TrackUIViewEvent(ViewNames.TrialExpiredView, Notes);

            // Setting 0 restarts the carousel from the start and starts the timer, since 0 is
            // below the last index of 4.
            SelectedIndex = 0;
            var products = SubscriptionService.AvailableProducts;
            // The current products are read at once because the subscription only reports later
            // changes.
            OnAvailableProductsChanged(products);
        }

        /// <summary>
        /// Called when this view was navigated from.
        /// </summary>
        /// <param name="navgiationContext">The <see cref="NavigationContext"/>.</param>
        public override void OnNavigatedFrom(NavigationContext navgiationContext)
        {
            Guard.ArgumentNotNull(navgiationContext, "navgiationContext");
            base.OnNavigatedFrom(navgiationContext);

            // Hands the same Notes value to whichever view is navigated to next.
            navgiationContext.Parameters.Add(CommonParameters.NotesName, Notes);
        }
        #endregion

        #region Private methods

        private void OnAvailableProductsChanged(object sender, ValueEventArgs<IReadOnlyCollection<Vpn.Client.Services.Subscription.ProductInfo>> e)
        {
            OnAvailableProductsChanged(e.Value);
        }

        private void OnAvailableProductsChanged(IReadOnlyCollection<Vpn.Client.Services.Subscription.ProductInfo> products)
        {
            Guard.ArgumentNotNull(products, "products");

            // Expects at least one product with IsOptionTrial set; the first such product supplies
            // both the SKU and the web link.
            var trialProduct = products.FirstOrDefault(x => x.IsOptionTrial);

            TrialSku = trialProduct.Id;
            TrialUrl = trialProduct.LinkToWeb;
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // Math.Min keeps the index in range. For example, a tick at index 3 gives 4, and the
            // setter then leaves the timer stopped.
            SelectedIndex = Math.Min(SelectedIndex + 1, Items.Count - 1);
        }

        private void OnSkipCommand(UIEventDescription description)
        {
            AnalyticsService.ScreenView(ScreenNames.TrialExpiredSkip);
            TrackUIClickEvent(description);
            // The click's Action value is passed along with the navigation to MainView.
            NavigateTo<MainView>(description.Action);
        }

        private void OnStartTrialCommand(UIEventDescription description)
        {
            AnalyticsService.ScreenView(ScreenNames.TrialExpiredStart);
            // The browser opens the trial product's link. The purchase-screen setting is then
            // recorded before the launch strategy runs.
            BrowserService.OpenUrl(TrialUrl);
            SettingsService.PurchaseScreen.Value = Constants.PopupOfferTrialExpiredValue;
            TrackUIClickEvent(description);
            ApplicationLaunchStrategy.Execute();
        }

        private void OnSignInCommand(UIEventDescription description)
        {
            AnalyticsService.ScreenView(ScreenNames.TrialExpiredSignUpIn);
            TrackUIClickEvent(description);

            // The menu view receives the click's placement as its Notes and is told to open with
            // its menu expanded.
            var parameters = new NavigationParameters
            {
                { CommonParameters.NotesName, description.Placement },
                { CommonParameters.ExpandMenu, true }
            };

            NavigateTo<MenuView>(parameters);
        }

        private void Previous(UIEventDescription description)
        {
            AnalyticsService.ScreenView(ScreenNames.TrialExpiredPrevious);
            TrackUIClickEvent(description);
            // The analytics and click are logged even when the carousel is already at the first
            // item and the index cannot move.
            if (SelectedIndex > 0)
            {
                SelectedIndex--;
            }
        }

        private void Next(UIEventDescription description)
        {
            AnalyticsService.ScreenView(ScreenNames.TrialExpiredNext);
            TrackUIClickEvent(description);
            // Mirrors Previous: the bound keeps the index at or below Items.Count - 1, and the
            // setter restarts the timer unless the last item is reached.
            if (SelectedIndex < Items.Count - 1)
            {
                SelectedIndex++;
            }
        }

        private void Done(UIEventDescription description)
        {
            AnalyticsService.ScreenView(ScreenNames.TrialExpiredDone);
            TrackUIClickEvent(description);
            // The trial controller receives the trial-expired view name in lower case.
            TrialController.Show(ViewNames.TrialExpiredView.ToLower());
        }
        #endregion
    }
}
