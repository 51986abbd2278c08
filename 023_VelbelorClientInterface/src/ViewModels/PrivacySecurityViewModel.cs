/*
 * Backs the privacy and security settings page. Each toggle property reads and writes one value in
 * the user settings service and reports the change to analytics. Two availability flags come from
 * the feature manager. Navigation drives its lifecycle: OnNavigatedTo stores the navigation source
 * in Notes, logs the page view, refreshes values that may have changed elsewhere and then
 * subscribes to feature changes, and OnNavigatedFrom unsubscribes. The two commands log a screen
 * view and a click, then navigate to the exclude-domains or protocol page, passing the click's
 * notes along.
 */
using System;
using System.Windows.Input;
using Foundation.Sdk.Features;
using Prism.Commands;
using Prism.Regions;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Interface.Events.MainWindow;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.UserSettings;

namespace Velbelor.Client.Interface.ViewModels
{
    internal sealed class PrivacySecurityViewModel : ClientViewModelBase
    {
        private readonly IUserSettingsService _userSettingsService;
        private readonly IFeatureManager _featureManager;

        /// <summary>
        /// Only the two services are kept; the properties below read the setting's Value on every
        /// access instead of caching it in a field.
        /// </summary>
        public PrivacySecurityViewModel(IUserSettingsService userSettingsService, IFeatureManager featureManager)
        {
            _userSettingsService = userSettingsService.CheckNull(nameof(userSettingsService));
            _featureManager = featureManager.CheckNull(nameof(featureManager));
        }

        public ICommand ExcludeDomainsCommand
        {
            // Each read of this property builds a new DelegateCommand. The parameter is the
            // UIEventDescription bound in the view, and its Notes are forwarded to NavigateTo.
            get { return new DelegateCommand<UIEventDescription>(OnExcludeDomainsCommandExecuted); }
        }

        public ICommand VpnProtocolCommand
        {
            get { return new DelegateCommand<UIEventDescription>(OnVpnProtocolCommandExecuted); }
        }

        /// <summary>
        /// The setter stores the value first and then reports it. The report fires on every
        /// assignment, even one that repeats the current value, and the setter raises no
        /// PropertyChanged itself.
        /// </summary>
        public bool ReconnectAutomatically
        {
            get { return _userSettingsService.ReconnectAutomatically.Value; }
            set
            {
                _userSettingsService.ReconnectAutomatically.Value = value;
                OnPrivacySecuritySwitchCommandExecuted(nameof(ReconnectAutomatically), value);
            }
        }

        public bool KillSwitch
        {
            get { return _userSettingsService.KillSwitch.Value; }
            set
            {
                _userSettingsService.KillSwitch.Value = value;
                OnPrivacySecuritySwitchCommandExecuted(nameof(KillSwitch), value);
            }
        }

        public bool PreventIPLeak
        {
            get { return _userSettingsService.PreventIPLeaks.Value; }
            set
            {
                _userSettingsService.PreventIPLeaks.Value = value;
                // The tracked action is the view-model property name, PreventIPLeak, not the
                // setting name PreventIPLeaks. The same holds for the hotspot and network toggles.
                OnPrivacySecuritySwitchCommandExecuted(nameof(PreventIPLeak), value);
            }
        }

        public bool UnsafeWiFiHotspots
        {
            get { return _userSettingsService.TurnOnForUnsafeHotspots.Value; }
            set
            {
                _userSettingsService.TurnOnForUnsafeHotspots.Value = value;
                OnPrivacySecuritySwitchCommandExecuted(nameof(UnsafeWiFiHotspots), value);
            }
        }

        public bool SafeWiFiHotspots
        {
            get { return _userSettingsService.TurnOnForSafeHotspots.Value; }
            set
            {
                _userSettingsService.TurnOnForSafeHotspots.Value = value;
                OnPrivacySecuritySwitchCommandExecuted(nameof(SafeWiFiHotspots), value);
            }
        }

        public bool OtherNetworks
        {
            get { return _userSettingsService.TurnOnForOtherNetworks.Value; }
            set
            {
                _userSettingsService.TurnOnForOtherNetworks.Value = value;
                OnPrivacySecuritySwitchCommandExecuted(nameof(OtherNetworks), value);
            }
        }

        /// <summary>
        /// This is re-read from the feature manager on each access. The view learns of changes only
        /// through OnFeatureChanged while the handler is attached.
        /// </summary>
        public bool PreventIPLeakAvailable
        {
            get { return _featureManager.IsFeatureEnabled(ClientFeatures.PreventIPLeak); }
        }

        public bool ExcludeDomainsAvailable
        {
            get { return _featureManager.IsFeatureEnabled(ClientFeatures.ExcludeDomains); }
        }

        public int ExcludedDomainsCount
        {
            // Counts the entries of the stored domain array.
            get { return _userSettingsService.ExcludedDomainsList.Value.Length; }
        }

        public string SelectedProtocol
        {
            get { return _userSettingsService.Protocol.Value; }
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            navigationContext.CheckNull(nameof(navigationContext));
            base.OnNavigatedTo(navigationContext);
            // The navigation parameter is cast to string and kept in Notes, which then tags every
            // switch event this page tracks.
            Notes = (string)navigationContext.Parameters[KnownNavigationKey.NavigateSource];
            TrackUIViewEvent(EventConstants.PrivacySettingsPageName, Notes);

            // Only these are refreshed, because they can be changed elsewhere while the page
            // is cached.
            RaisePropertyChanged(nameof(KillSwitch));
            RaisePropertyChanged(nameof(SelectedProtocol));
            RaisePropertyChanged(nameof(ExcludedDomainsCount));

            //Attach event handlers after RaisePropertyChanged calls
            AttachEventHandlers();
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);

            //Detach event handlers on navigation
            DetachEventHandlers();
        }

        /// <summary>
        /// The subscription lasts only from OnNavigatedTo to OnNavigatedFrom, so a cached page
        /// stops receiving feature events while it is off screen.
        /// </summary>
        private void AttachEventHandlers()
        {
            _featureManager.FeatureChanged += OnFeatureChanged;
        }

        private void DetachEventHandlers()
        {
            _featureManager.FeatureChanged -= OnFeatureChanged;
        }

        private void OnFeatureChanged(object sender, FeatureChangedEventArgs e)
        {
            // Only the two features this page shows are mapped; any other key is ignored.
            if (e.FeatureKey == ClientFeatures.PreventIPLeak)
            {
                RaisePropertyChanged(nameof(PreventIPLeakAvailable));
            }
            else if(e.FeatureKey == ClientFeatures.ExcludeDomains)
            {
                RaisePropertyChanged(nameof(ExcludeDomainsAvailable));
            }
        }

        private void OnExcludeDomainsCommandExecuted(UIEventDescription obj)
        {
            // The screen view and click are logged before navigating, and obj.Notes is handed to
            // NavigateTo along with the target view.
            AnalyticsService.ScreenView(EventConstants.ExcludeDomainsPageName);
            TrackUIClickEvent(obj);
            NavigateTo<Velbelor.Client.Interface.Views.ExcludeDomainsView>(obj.Notes);
        }

        private void OnVpnProtocolCommandExecuted(UIEventDescription obj)
        {
            AnalyticsService.ScreenView(EventConstants.VpnProtocolPageName);
            TrackUIClickEvent(obj);
            NavigateTo<Velbelor.Client.Interface.Views.ProtocolsView>(obj.Notes);   
        }
 
        /// <summary>
        /// For example, turning KillSwitch on gives the action "KillSwitch" and State_On. These are
        /// formatted into PrivacySettingsSwitchFormat under the invariant culture, so the screen
        /// title does not vary with locale. A switch-click event then records the same action, the
        /// page's Notes, this page as placement and the new state.
        /// </summary>
        private void OnPrivacySecuritySwitchCommandExecuted(string action, bool isEnabled)
        {
            var state = isEnabled ? TrackingConstants.State_On : TrackingConstants.State_Off;
            var screenTitle = string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                EventConstants.PrivacySettingsSwitchFormat, action, state);
            AnalyticsService.ScreenView(screenTitle);

            var actionEvent = Foundation.Common.Data.DataContract.Create<IUISwitchClickEvent>();
            actionEvent.Action = action;
            actionEvent.Notes = Notes;
            actionEvent.Placement = EventConstants.PrivacySettingsPageName;
            actionEvent.Enabled = isEnabled;

            EventTracker.Track(actionEvent);
        }
    }
}
