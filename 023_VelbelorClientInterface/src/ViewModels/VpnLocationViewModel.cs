/*
 * A view model for picking a VPN location: it lists the service's available locations, opens a
 * location's sub-locations when it has any, and either applies the choice or sends non-premium
 * users to the subscription page. Initialize loads the list and subscribes to the location
 * service's change events. Every switch between the top-level list and a sub-location list goes
 * through SelectLocation, which keeps SelectedLocation, AvailableLocations and WindowTitle in
 * step. A non-null SelectedLocation means the sub-location list is showing, and GoBack uses that
 * to tell the two views apart.
 */
using Velbelor.Client.Interface.Views;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Vpn;
using Foundation.Tracking;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Unity;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.Tracking.VL;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.VirtualLocation;

namespace Velbelor.Client.Interface.ViewModels
{
    internal sealed class VpnLocationViewModel : ClientViewModelBase
    {
        /// <summary>
        /// Used only to sort sub-locations when a location is opened; the top-level list keeps the
        /// order the service gives.
        /// </summary>
        private readonly IComparer<VpnLocation> _virtualLocationComparer;
        private IReadOnlyCollection<VpnLocation> _availableLocations;
        /// <summary>
        /// Non-null only while that location's sub-locations are listed.
        /// </summary>
        private VpnLocation _selectedLocation;
        private UserType _userType;
        private string _currentLocationCode;
        private string _windowTitle;

        public VpnLocationViewModel()
        {
            // Order: codes that are equal ignoring case compare as 0. A code whose text after its
            // first two characters is exactly "-" comes first. Shorter codes come before longer
            // ones, and equal lengths are ordered by resolved country name, ignoring case.
            // Example: "US-" against "USNY" gives -1 because "US-".Substring(2) is "-"; "FR"
            // against "DEU" gives -1 because 2 < 3.
            _virtualLocationComparer = Comparer<VpnLocation>.Create(
                delegate (VpnLocation left, VpnLocation right)
                {
                    if (string.Equals(left.Code, right.Code, StringComparison.OrdinalIgnoreCase))
                        return 0;

                    if (left.Code.Length > 2 && string.Equals(left.Code.Substring(2), "-", StringComparison.OrdinalIgnoreCase))
                        return -1;

                    if (right.Code.Length > 2 && string.Equals(right.Code.Substring(2), "-", StringComparison.OrdinalIgnoreCase))
                        return 1;

                    if (left.Code.Length < right.Code.Length) return -1;
                    if (left.Code.Length > right.Code.Length) return 1;

                    return string.Compare(
                        CountryNameResolver.Resolve(left.Code),
                        CountryNameResolver.Resolve(right.Code),
                        StringComparison.OrdinalIgnoreCase);
                }
            );

            _windowTitle = LocalizedResources.SelectVl_Title;
        }

        /// <summary>
        /// Each read of this property builds a new command.
        /// </summary>
        public ICommand SelectVirtualLocationCommand => new DelegateCommand<UIEventDescription>(
            delegate (UIEventDescription parameter)
            {
                Guard.ArgumentNotNull(parameter, "parameter");

                // A parameter that is not a VpnLocation is ignored, and nothing is tracked.
                var location = parameter.Parameter as VpnLocation;
                if (location != null)
                {
                    parameter.Notes = CountryNameResolver.Resolve(location.ToString());

                    TrackUIClickEvent(parameter);

                    var evt = DataContract.Create<IVirtualLocationSelected>();

                    evt.Location = location.Code;
                    EventTracker.Track(evt);

                    // A location with sub-locations is opened for browsing, not applied.
                    if (location.SubLocations.Any())
                    {
                        SelectLocation(location, true);
                    }
                    else if (!string.Equals(location.Code, DescriptionHelper.AutoLabel, StringComparison.OrdinalIgnoreCase) &&
                        UserType != UserType.Premium)
                    {
                        // A non-premium user picking anything other than the auto entry is sent to
                        // the subscription page. A second click is tracked there with the
                        // premium-country notes.
                        var evt2 = new UIEventDescription
                        {
                            Action = UIEventActions.Click,
                            Placement = UIEventNames.SelectLocationPage,
                            Notes = TrackingHelper.PremiumCountryNotes
                        };

                        TrackUIClickEvent(evt2);

                        var parameters = new NavigationParameters
                        {
                            { "Placement", evt2.Placement },
                            { SubscriptionViewModel.TargetLocation, UpdateLocationTarget.Location },
                        };

                        NavigateTo<SubscriptionView>(parameters);
                    }
                    else
                    {
                        // Auto, or any pick by a premium user, is applied through the service
                        // before going back to the main view.
                        VirtualLocationService.CurrentLocation = location;
                        NavigateTo<MainView>(string.Empty);
                    }
                }
            }
        );

        /// <summary>
        /// Does nothing for premium users. Otherwise it navigates with the same parameters as the
        /// subscription branch of the select command.
        /// </summary>
        public ICommand GoPremiumCommand => new DelegateCommand<UIEventDescription>(
            delegate (UIEventDescription parameter)
            {
                if (UserType == UserType.Premium)
                    return;

                TrackUIClickEvent(parameter);

                var parameters = new NavigationParameters
                {
                    { "Placement", parameter.Placement },
                    { SubscriptionViewModel.TargetLocation, UpdateLocationTarget.Location }
                };

                NavigateTo<SubscriptionView>(parameters);
            }
        );

        public UserType UserType
        {
            get { return _userType; }
            set { SetProperty(ref _userType, value); }
        }

        public VpnLocation SelectedLocation
        {
            get { return _selectedLocation; }
            set { SetProperty(ref _selectedLocation, value); }
        }

        public IReadOnlyCollection<VpnLocation> AvailableLocations
        {
            get { return _availableLocations; }
            set { SetProperty(ref _availableLocations, value); }
        }

        public string CurrentLocationCode
        {
            get { return _currentLocationCode; }
            set { SetProperty(ref _currentLocationCode, value); }
        }

        public string WindowTitle
        {
            get { return _windowTitle; }
            set { SetProperty(ref _windowTitle, value); }
        }

        [Dependency]
        internal ICountryNameResolver CountryNameResolver { get; set; }

        [Dependency]
        internal IUserService UserService { get; set; }

        /// <summary>
        /// AvailableLocations is filled from the service before the handlers are attached, so the
        /// list is populated even if no change event ever fires.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Get available locations
            AvailableLocations = VirtualLocationService.AvailableLocations;
            VirtualLocationService.CurrentLocationChanged += OnVirtualLocationChanged;
            VirtualLocationService.AvailableLocationsChanged += OnAvailableLocationsChanged;
            // Passing false always starts at the top-level list, whatever the current location is.
            // The current location is only recorded as a code by the next call.
            SelectLocation(VirtualLocationService.CurrentLocation, false);
            UpdateCurrentLocation(VirtualLocationService.CurrentLocation);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            Guard.ArgumentNotNull(navigationContext, "navigationContext");

            base.OnNavigatedTo(navigationContext);

            // The navigating page supplies a Placement. It is kept as Notes and sent with the
            // page-view event.
            Notes = (string)navigationContext.Parameters["Placement"];
            TrackUIViewEvent(UIEventNames.SelectLocationPage, Notes);

            // Read again on every navigation, so the premium check in both commands uses the
            // user's current type.
            UserType = UserService.UserType;
        }

        /// <summary>
        /// While sub-locations are showing, back returns to the top-level list and stays on this
        /// page. Only from the top level does it leave through the base class.
        /// </summary>
        protected override void GoBack(UIEventDescription parameter)
        {
            if (SelectedLocation != null)
            {
                TrackUIClickEvent(parameter);
                SelectLocation(VirtualLocationService.CurrentLocation, false);
            }
            else
            {
                base.GoBack(parameter);
            }
        }

        /// <summary>
        /// A change of the current location also drops any open sub-location list.
        /// </summary>
        private void OnVirtualLocationChanged(object sender, ValueEventArgs<VpnLocation> e)
        {
            SelectLocation(e.Value, false);
            UpdateCurrentLocation(e.Value);
        }

        private void OnAvailableLocationsChanged(object sender, ValueEventArgs<IReadOnlyCollection<VpnLocation>> e)
        {
            // If a location is open, SelectLocation then replaces this list again with that
            // location's sorted sub-locations. It falls back to the top-level list if the location
            // no longer has any. It reuses the SelectedLocation instance held from before the
            // update.
            AvailableLocations = e.Value;

            // Reselect location if appropriate
            if (SelectedLocation != null)
                SelectLocation(SelectedLocation, SelectedLocation.SubLocations.Any());
        }

        /// <summary>
        /// A null location takes the top-level branch even when displaySubLocations is true.
        /// </summary>
        private void SelectLocation(VpnLocation location, bool displaySubLocations = false)
        {
            if (displaySubLocations && location != null)
            {
                SelectedLocation = location;
                AvailableLocations = location.SubLocations
                    .OrderBy(x => x, _virtualLocationComparer).ToArray();
                WindowTitle = CountryNameResolver.Resolve(location.Code);
            }
            else
            {
                SelectedLocation = null;
                AvailableLocations = VirtualLocationService.AvailableLocations;
                WindowTitle = LocalizedResources.SelectVl_Title;
            }
        }

        private void UpdateCurrentLocation(VpnLocation location)
        {
            // With no current location, the auto label is shown as the code.
            CurrentLocationCode = location?.Code ?? DescriptionHelper.AutoLabel;
        }
    }
}
