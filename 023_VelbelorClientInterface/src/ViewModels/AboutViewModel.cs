using System;
using System.Globalization;
using System.Windows.Input;
using Foundation.Sdk;
using Prism.Commands;
using Prism.Regions;
using Velbelor.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.Support;

namespace Velbelor.Client.Interface.ViewModels
{
    /// <summary>
    /// View model for about dialog
    /// </summary>
    internal sealed class AboutViewModel : ClientViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public AboutViewModel()
        {
        }
        #endregion

        #region Commands

        /// <summary>
        /// Command for terms of service
        /// </summary>
        public ICommand ShowTermsOfServiceCommand
        {
            // A new command is created on every get, so bindings must not rely on getting the same
            // instance back.
            get { return new DelegateCommand<UIEventDescription>(ShowTermsOfService); }
        }

        /// <summary>
        /// Command for privacy policy
        /// </summary>
        public ICommand ShowPrivacyPolicyCommand
        {
            get { return new DelegateCommand<UIEventDescription>(ShowPrivacyPolicy); }
        }

        /// <summary>
        /// Gets the version of the Product
        /// </summary>
        public string Version
        {
            get
            {
                if (ProductInstance.Version.Build == 99)
                {
                    // The "y" specifier drops the century and leading zero, so year 2005 prints as
                    // "5", and InvariantCulture keeps the output the same on every machine.
                    return string.Format(CultureInfo.InvariantCulture, "{0}.{1:y-MM-dd}", ProductInstance.Version, ProductInstance.Release);
                }

                return ProductInstance.Version.ToString();
            }
        }

        #endregion

        #region Unity Dependecies

        /// <summary>
        /// Gets/Sets instance of Product Instance
        /// </summary>
        [Unity.Dependency]
        internal IProductInstance ProductInstance
        {
            get;
            set;
        }

        /// <summary>
        /// Support Service
        /// </summary>
        [Unity.Dependency]
        internal ISupportService SupportService
        {
            get;
            set;
        }
        #endregion

        #region Route Methods

        /// <summary>
        /// Occurs when the ViewModel is attached to the View and is navigated to 
        /// </summary>
        /// <param name="navigationContext"></param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            Guard.ArgumentNotNull(navigationContext, StringTable.Get(3768));
            base.OnNavigatedTo(navigationContext);
            // A missing parameter yields null and a non-string value throws on the cast; Notes is
            // then sent with the view event.
            Notes = (string)navigationContext.Parameters[StringTable.Get(3806)];

            // Track
            TrackUIViewEvent(StringTable.Get(3820), Notes);
        }

        /// <summary>
        /// Occurs when this ViewModel is navigated From
        /// </summary>
        /// <param name="navigationContext"></param>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Guard.ArgumentNotNull(navigationContext, StringTable.Get(3768));
            base.OnNavigatedFrom(navigationContext);
            // Notes is written back into the parameters when leaving, so the next view receives
            // the same value under the same key.
            navigationContext.Parameters.Add(StringTable.Get(3806), Notes);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Navigates to the Terms of service
        /// </summary>
        void ShowTermsOfService(UIEventDescription eventDescription)
        {
            // The screen view is recorded before the browser opens, so it is logged even if
            // opening the URL throws; the click event is not logged in that case.
            AnalyticsService.ScreenView(StringTable.Get(3834));
            // The Uri constructor throws if the stored string is not an absolute URI.
            BrowserService.OpenUrl(new Uri(StringTable.Get(3898)));
            TrackUIClickEvent(eventDescription);
        }

        /// <summary>
        /// Navigates to the Privacy policy
        /// </summary>
        void ShowPrivacyPolicy(UIEventDescription eventDescription)
        {
            // This follows the same order as the terms handler: screen view, then browser, then
            // click tracking.
            AnalyticsService.ScreenView(StringTable.Get(3962));
            BrowserService.OpenUrl(new Uri(StringTable.Get(4022)));
            TrackUIClickEvent(eventDescription);
        }

        #endregion
    }
}
