using System;
using System.Threading.Tasks;
using System.Linq;
using Foundation.Common.Vpn;
using Prism.Regions;
using Velbelor.Client.Interface.CustomProtocol;
using Velbelor.Client.Interface.ViewModels;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Events;
using Vpn.Client.Interface.Events.MainWindow;
using Vpn.Client.Interface.ViewModels.Enums;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Services.VirtualLocation;
using Prism.Events;
using Xunit;
using ConnectionState = Vpn.Common.Rpc.ConnectionState;

namespace Velbelor.Client.Interface.Tests
{
    /// <summary>
    /// The home screen (MainViewModel). Its connect button's handler shows the rating dialog after a
    /// disconnect and so cannot be compiled under Mono (no WPF); connecting and disconnecting are
    /// run here through the home screen's reconnect on a location change, which uses the same steps.
    /// </summary>
    public class HomeTests
    {
        [Fact]
        public async Task The_connect_button_and_character_follow_the_connection()
        {
            using (var host = new ClientHost())
            {
                var home = host.Resolve<MainViewModel>();
                try
                {
                    await host.Vpn.Switch(ConnectionState.Connecting);
                    Assert.Equal(ConnectButtonState.Connecting, home.ConnectButtonState);
                    Assert.Equal(CharacterType.Connecting, home.CharacterType);

                    await host.Vpn.Switch(ConnectionState.Connected);
                    Assert.Equal(ConnectButtonState.Connected, home.ConnectButtonState);
                    Assert.Equal(CharacterType.Connected, home.CharacterType);
                    Assert.Equal("Connect", home.Notes);
                    Assert.False(host.Resolve<IApplicationSettingsService>().FirstTimeConnection.Value);
                }
                finally
                {
                    home.Dispose();
                }
            }
        }

        [Fact]
        public async Task A_new_location_while_connected_disconnects_and_connects_there()
        {
            using (var host = new ClientHost())
            {
                var home = host.Resolve<MainViewModel>();
                try
                {
                    await host.Vpn.Switch(ConnectionState.Connected);

                    host.Resolve<IVirtualLocationService>().CurrentLocation = new VpnLocation("DE");

                    Assert.True(ClientHost.Eventually(() => host.Vpn.Connects.Contains(("DE", "HomeView"))));
                    Assert.Equal(new[] { "HomeView" }, host.Vpn.Disconnects);
                    Assert.Equal(new[] { "Disconnect", "Connect" }, host.Analytics.Screens);
                    Assert.Equal("DE", home.CurrentVirtualLocationCode);
                }
                finally
                {
                    home.Dispose();
                }
            }
        }

        [Fact]
        public void A_second_launch_without_a_link_brings_the_running_window_forward()
        {
            using (var host = new ClientHost())
            {
                var home = host.Resolve<MainViewModel>();
                var activations = 0;
                host.Resolve<IEventAggregator>().GetEvent<ShowAndActivateMainWindowEvent>().Subscribe(() => activations++);
                try
                {
                    new UriHandler().HandleUri(new Uri("velbelor://Activate"));

                    Assert.Equal(1, activations);
                }
                finally
                {
                    home.Dispose();
                }
            }
        }

        [Fact]
        public void The_shell_loading_greets_a_user_who_never_connected()
        {
            using (var host = new ClientHost())
            {
                var home = host.Resolve<MainViewModel>();
                var messages = new System.Collections.Generic.List<string>();
                var events = host.Resolve<IEventAggregator>();
                events.GetEvent<NotificationMessageEvent>().Subscribe(messages.Add);
                try
                {
                    new ShellViewModel { EventAggregator = events }.WindowLoadedCommand.Execute(null);

                    Assert.Equal(new[] { LocalizedResources.FirstTime_Message }, messages);
                }
                finally
                {
                    home.Dispose();
                }
            }
        }
    }
}
