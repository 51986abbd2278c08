using System;
using System.Threading.Tasks;
using System.Linq;
using Prism.Regions;
using Velbelor.Client.Interface.ViewModels;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.UserSettings;
using Xunit;
using ConnectionState = Vpn.Common.Rpc.ConnectionState;

namespace Velbelor.Client.Interface.Tests
{
    public class SettingsTests
    {
        private static NavigationContext From(string notes) =>
            new NavigationContext(null, new Uri("View", UriKind.Relative), new NavigationParameters { { "Notes", notes } });

        [Fact]
        public void A_settings_switch_is_stored_and_tracked()
        {
            using (var host = new ClientHost())
            {
                var settings = host.Resolve<PrivacySecurityViewModel>();
                settings.OnNavigatedTo(From("Menu"));

                settings.KillSwitch = true;

                Assert.True(host.Resolve<IUserSettingsService>().KillSwitch.Value);
                Assert.Contains("Settings/KillSwitch/On", host.Analytics.Screens);
                var click = host.Events.Events.OfType<IUISwitchClickEvent>().Single();
                Assert.Equal(("KillSwitch", true, "Menu"), (click.Action, click.Enabled, click.Notes));
            }
        }

        [Fact]
        public void Gated_options_are_offered_only_while_the_VPN_service_enables_them()
        {
            using (var host = new ClientHost())
            {
                var settings = host.Resolve<PrivacySecurityViewModel>();
                Assert.False(settings.PreventIPLeakAvailable);

                host.Vpn.Features.Add(ClientFeatures.PreventIPLeak);

                Assert.True(settings.PreventIPLeakAvailable);
                Assert.False(settings.ExcludeDomainsAvailable);
            }
        }

        [Fact]
        public void Excluded_domains_are_taken_from_what_is_typed_checked_and_saved_on_leaving()
        {
            using (var host = new ClientHost())
            {
                var domains = host.Resolve<ExcludeDomainsViewModel>();
                domains.OnNavigatedTo(From("Settings"));
                var add = new UIEventDescription { Action = "AddDomain" };

                domains.Domain = "www.example.com/page";
                domains.AddDomainCommand.Execute(add);
                domains.Domain = "not a domain";
                domains.AddDomainCommand.Execute(add);

                Assert.Equal(LocalizedResources.ExcludeDomains_InvalidDomainMessage, domains["Domain"]);
                Assert.Equal(new[] { "www.example.com" }, domains.Domains.Select(x => x.Domain));
                domains.OnNavigatedFrom(From("Settings"));
                var saved = host.Resolve<IUserSettingsService>().ExcludedDomainsList.Value.Single();
                Assert.Equal(("www.example.com", true), (saved.Domain, saved.Excluded));
            }
        }

        [Fact]
        public void The_excluded_domain_count_is_new_on_return_from_the_domain_page()
        {
            using (var host = new ClientHost())
            {
                var settings = host.Resolve<PrivacySecurityViewModel>();
                settings.OnNavigatedTo(From("Menu"));
                settings.OnNavigatedFrom(From("Menu"));
                var domains = host.Resolve<ExcludeDomainsViewModel>();
                domains.OnNavigatedTo(From("Settings"));
                domains.Domain = "example.com";
                domains.AddDomainCommand.Execute(new UIEventDescription { Action = "AddDomain" });
                domains.OnNavigatedFrom(From("Settings"));
                var raised = new System.Collections.Generic.List<string>();
                settings.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

                settings.OnNavigatedTo(From("Settings"));

                Assert.Contains(nameof(PrivacySecurityViewModel.ExcludedDomainsCount), raised);
                Assert.Equal(1, settings.ExcludedDomainsCount);
            }
        }

        [Fact]
        public async Task A_domain_change_asks_to_apply_only_while_connected_and_only_when_it_takes_effect()
        {
            using (var host = new ClientHost())
            {
                await host.Vpn.Switch(ConnectionState.Connected);
                var domains = host.Resolve<ExcludeDomainsViewModel>();
                domains.OnNavigatedTo(From("Settings"));

                domains.Domain = "example.com";
                domains.AddDomainCommand.Execute(new UIEventDescription());
                Assert.False(domains.IsApplyButtonVisible);

                domains.ExcludeDomains = true;
                domains.ExcludeDomainsCommand.Execute(null);
                Assert.True(domains.IsApplyButtonVisible);

                await host.Vpn.Switch(ConnectionState.Disconnected);
                Assert.False(domains.IsApplyButtonVisible);
            }
        }

        /// <summary>
        /// The protocol screen (ProtocolViewModel) takes the dialog service in its constructor and so
        /// cannot be created under Mono; this is the setting it writes, as the service link carries it.
        /// </summary>
        [Fact]
        public void The_chosen_protocol_is_stored_and_handed_to_the_VPN_service()
        {
            using (var host = new ClientHost())
            {
                var settings = host.Resolve<IUserSettingsService>();
                Assert.Equal("auto", settings.Protocol.Value);

                settings.Protocol.Value = "ikev2";

                Assert.True(ClientHost.Eventually(() => host.Vpn.Settings.Any(x => x.VpnProtocol == "ikev2")));
            }
        }
    }
}
