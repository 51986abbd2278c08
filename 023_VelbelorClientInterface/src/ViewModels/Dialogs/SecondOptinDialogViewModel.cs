using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Velbelor.Client.Interface.Views;
using Foundation.Common;
using Foundation.Common.Contracts;
using Prism.Commands;
using Prism.Regions;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.Subscription;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
    /// <summary>
    /// Represents the offer view model.
    /// </summary>
    internal sealed class SecondOptinDialogViewModel: FolderViewModel
    {
        /// <summary>
        /// Both trial fields stay null until SetTrialProducts has run once, either on navigation or
        /// on an AvailableProductsChanged event.
        /// </summary>
        private string _trialSku;
        private Uri _trialUrl;

        /// <summary>
        /// Gets the command associated with starting of the trial.
        /// </summary>
        public ICommand StartTrialCommand
        {
            // A new command is created on every read of this property, so a binding that reads it
            // twice gets two different instances.
            get { return new DelegateCommand<UIEventDescription>(OnStartTrialCommand); }
        }

        /// <summary>
        /// Gets the command associated with declining the trial offer.
        /// </summary>
        public ICommand DeclineOfferCommand
        {
            get { return new DelegateCommand<UIEventDescription>(OnDeclineTrialCommand); }
        }

        /// <summary>
        /// Gets or sets the SKU.
        /// </summary>
        public string TrialSku
        {
            get { return _trialSku; }
            set { SetProperty(ref _trialSku, value); }
        }

        /// <summary>
        /// Gets or sets the trial URL.
        /// </summary>
        private Uri TrialUrl
        {
            get { return _trialUrl; }
            set { SetProperty(ref _trialUrl, value); }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // The subscription runs for the lifetime of this instance and is never removed here,
            // so trial data keeps updating while the view is not shown.
            SubscriptionService.AvailableProductsChanged += OnAvailableProductsChanged;
        }

        /// <summary>
        /// Called when the view model is navigated to.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            var products = SubscriptionService.AvailableProducts;
            SetTrialProducts(products);
            // The cast requires the Text parameter to be a string or null; any other type throws
            // an InvalidCastException during navigation.
            Notes = (string) navigationContext.Parameters[NavigationConstants.Text];
            TrackUIViewEvent("Placement:Folder_RegularSales|Title:Get an Exclusive Deal", Notes);
        }

        /// <summary>
        /// Closes this view model performing the specified action and UI click event description.
        /// </summary>
        /// <param name="description">The UI event description.</param>
        protected override void Close(UIEventDescription description)
        {
            // Closing the dialog counts as declining the offer, so the decline analytics event and
            // the navigation to MainView fire here too.
            OnDeclineTrialCommand(description);
        }
        
        /// <summary>
        /// Called when available products have been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private void OnAvailableProductsChanged(
            object sender,
            ValueEventArgs<IReadOnlyCollection<ProductInfo>> eventArgs)
        {
            SetTrialProducts(eventArgs.Value);
        }

        /// <summary>
        /// Sets the trial products.
        /// </summary>
        /// <param name="products">The products.</param>
        private void SetTrialProducts(IReadOnlyCollection<ProductInfo> products)
        {
            // The assert covers only a null collection; an empty collection passes and is handled
            // on the next lines.
            Debug.AssertNotNull(products, Reflector.GetMemberName(() => products));
            // When no product is marked IsOptionTrial, product is null and reading Id throws a
            // NullReferenceException.
            var product = products.FirstOrDefault(x => x.IsOptionTrial);
            TrialSku = product.Id;
            TrialUrl = product.LinkToWeb;
        }

        /// <summary>
        /// Called when start trial offer asked.
        /// </summary>
        /// <param name="description">The UI event description.</param>
        private void OnStartTrialCommand(UIEventDescription description)
        {
            AnalyticsService.ScreenView("Placement:RegularSales_Folder|Action:Start Trial");
            // TrialUrl is whatever the last SetTrialProducts call set, so the browser opens the
            // most recent trial link.
            BrowserService.OpenUrl(TrialUrl);
            // The trial choice is saved before navigating away, so the setting holds "Offer:trial"
            // even if the user never completes the purchase in the browser.
            SettingsService.PurchaseScreen.Value = "Offer:trial";
            TrackUIClickEvent(description);
            NavigateTo<MainView>(string.Empty);
            // The dialog is dismissed last, after navigation has already switched to MainView.
            DialogService.DismissDialog();
        }

        /// <summary>
        /// Called when the trial offer is declined.
        /// </summary>
        /// <param name="description">The UI event description.</param>
        private void OnDeclineTrialCommand(UIEventDescription description)
        {
            AnalyticsService.ScreenView("Placement:RegularSales_Folder|Action:Decline Trial");
            TrackUIClickEvent(description);
            NavigateTo<MainView>(string.Empty);
            DialogService.DismissDialog();
        }
    }
}
