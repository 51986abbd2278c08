using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Rpc.Subscription;
using Foundation.Common.Vpn;
using Foundation.UnifiedApi;
using Foundation.Update.Tests;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.VirtualLocation;
using Xunit;

namespace Vpn.Client.Services.Tests
{
    public class VirtualLocationTests
    {
        [Fact]
        public void Locations_are_listed_optimal_US_and_UK_first_then_by_country_name()
        {
            using (var host = new ServicesHost())
            {
                var locations = host.Resolve<IVirtualLocationService>().AvailableLocations;

                Assert.Equal(new[] { "OP", "US", "GB", "AT", "FR", "DE" }, locations.Select(x => x.Code));
                Assert.Equal(new[] { "FR", "FRPAR" }, locations.Single(x => x.Code == "FR").SubLocations.Select(x => x.Code));
                var names = host.Resolve<ICountryNameResolver>();
                Assert.Equal("Austria", names.Resolve("at"));
                Assert.Null(names.Resolve("OP"));
                Assert.Null(names.Resolve("FRPAR"));
            }
        }

        [Fact]
        public async Task Only_a_premium_user_keeps_a_selected_location()
        {
            var data = new MemoryContainer();
            data.CreateSecureValuable("VirtualLocation", string.Empty).Value = "DE";
            using (var host = new ServicesHost(data))
            {
                var locations = host.Resolve<IVirtualLocationService>();
                Assert.Null(locations.CurrentLocation);

                await host.Backend.SignIn(new SignInInfo { Login = "user@mail.example", Password = "secret" });
                host.Backend.AddPackage("user@mail.example", new SubscriptionPackage { ExpirationDate = DateTime.UtcNow.AddDays(30) });
                await host.Resolve<ISubscriptionService>().UpdateSubscriptionInfo();
                Assert.Equal(VpnLocation.Default, locations.CurrentLocation);
                locations.CurrentLocation = new VpnLocation("DE");

                await host.Backend.SignOut();
                await host.Resolve<ISubscriptionService>().UpdateSubscriptionInfo();

                Assert.Equal(UserType.Free, host.Resolve<IUserService>().UserType);
                Assert.Null(locations.CurrentLocation);
            }
        }
    }
}
