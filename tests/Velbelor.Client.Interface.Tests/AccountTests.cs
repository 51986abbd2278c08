using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Common.Rpc.Subscription;
using Foundation.UnifiedApi;
using Prism.Regions;
using Velbelor.Client.Interface.ViewModels;
using Velbelor.Client.Interface.ViewModels.Dialogs;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Services.Linking;
using Vpn.Client.Services.Subscription;
using Xunit;

namespace Velbelor.Client.Interface.Tests
{
    /// <summary>
    /// Signing in (linking the device by email). The device linking service and the sign-out
    /// screen report through the dialog service, which Mono cannot load: linking is recorded here,
    /// and signing out is followed through the code only.
    /// </summary>
    public class AccountTests
    {
        private static NavigationContext Context(NavigationParameters parameters = null) =>
            new NavigationContext(null, new Uri("View", UriKind.Relative), parameters ?? new NavigationParameters());

        [Fact]
        public void Signing_in_links_the_device_only_for_a_valid_email_address()
        {
            using (var host = new ClientHost())
            {
                var signIn = host.Resolve<SignInDialogViewModel>();
                signIn.OnNavigatedTo(Context());

                signIn.Email = "not an address";
                signIn.SignInCommand.Execute(null);
                Assert.Equal(LocalizedResources.Link_Error_InvalidEmail, signIn["Email"]);
                Assert.Empty(host.Linking.Links);

                signIn.Email = "me@mail.example";
                signIn.SignInCommand.Execute(null);

                Assert.Equal(new[] { "me@mail.example" }, host.Linking.Links);
                Assert.Equal("me@mail.example", host.Resolve<IApplicationSettingsService>().UserEmailAddress.Value);
                Assert.True(signIn.IsWaiting);
            }
        }

        /// <summary>
        /// The menu's arrival handler can open the sign-in dialog and so cannot be compiled under
        /// Mono; its linking button shows the account on its own.
        /// </summary>
        [Fact]
        public async Task The_linking_button_shows_the_signed_in_account_and_its_link_status()
        {
            using (var host = new ClientHost())
            {
                var button = host.Resolve<LinkingButtonViewModel>();
                var settings = host.Resolve<IApplicationSettingsService>();
                Assert.Equal(DeviceLinkingStatus.NotLinked, button.LinkingStatus);

                await host.Backend.SignIn(new SignInInfo { Login = "me@mail.example", Password = "secret" });
                await host.Resolve<ISubscriptionService>().UpdateSubscriptionInfo();
                settings.LinkingStatus.Value = DeviceLinkingStatus.Confirmed;

                Assert.Equal("me@mail.example", button.UserEmail);
                Assert.Equal(DeviceLinkingStatus.Confirmed, button.LinkingStatus);
            }
        }
    }
}
