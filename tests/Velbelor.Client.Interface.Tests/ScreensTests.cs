using System;
using System.Threading.Tasks;
using System.Linq;
using Foundation.Common.Vpn;
using Prism.Regions;
using Velbelor.Client.Interface.ViewModels;
using Velbelor.Client.Interface.ViewModels.Dialogs;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.VirtualLocation;
using Xunit;
using ConnectionState = Vpn.Common.Rpc.ConnectionState;

namespace Velbelor.Client.Interface.Tests
{
    public class ScreensTests
    {
        private static NavigationContext Context(NavigationParameters parameters = null) =>
            new NavigationContext(null, new Uri("View", UriKind.Relative), parameters ?? new NavigationParameters());

        /// <summary>
        /// Picking a location sends a free user to the plans or goes back home, both by view type,
        /// which Mono cannot load; the list and the current location it shows are checked here.
        /// </summary>
        [Fact]
        public void The_location_list_shows_the_services_locations_and_the_chosen_one()
        {
            using (var host = new ClientHost())
            {
                var service = host.Resolve<IVirtualLocationService>();
                Assert.True(ClientHost.Eventually(() => service.AvailableLocations.Count == 6));
                var locations = host.Resolve<VpnLocationViewModel>();
                Assert.Equal(service.AvailableLocations, locations.AvailableLocations);
                Assert.Equal("OP", locations.CurrentLocationCode);

                service.CurrentLocation = new VpnLocation("FR");

                Assert.Equal("FR", locations.CurrentLocationCode);
            }
        }

        [Fact]
        public async Task The_rating_panel_closes_when_the_connection_comes_back()
        {
            using (var host = new ClientHost())
            {
                var rating = host.Resolve<RatingDialogViewModel>();
                rating.OnNavigatedTo(Context(new NavigationParameters { { "Notes", "Disconnect" } }));
                Assert.True(rating.IsRatingVisible);

                await host.Vpn.Switch(ConnectionState.Connecting);

                Assert.False(rating.IsRatingVisible);
                Assert.Equal("ConnectionBadRating", host.Events.Events.OfType<IUIViewEvent>().Single().Placement);
            }
        }

        [Fact]
        public void Contact_us_mails_support_or_opens_the_help_pages()
        {
            using (var host = new ClientHost())
            {
                var contact = host.Resolve<ContactUsViewModel>();

                contact.EmailCommand.Execute(new UIEventDescription());
                contact.SupportCommand.Execute(new UIEventDescription());

                Assert.Equal((1, 1), (host.Support.Emails, host.Support.Contacts));
                Assert.Equal(new[] { "EmailUsDialogShown", "ContactSupportShown" }, host.Analytics.Screens);
            }
        }
    }
}
