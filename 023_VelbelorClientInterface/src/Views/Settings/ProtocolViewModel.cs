/*
 * Backs the protocol settings screen. The protocol list comes from the service management and is
 * sorted with "auto" first. The chosen protocol is read from and written to user settings, and
 * each change is reported to analytics. On arrival the current protocol is snapshotted, and the
 * connection's Establish event is subscribed until the screen is left. When the user goes back
 * after changing the protocol and a reconnect is possible, a reconnect dialog is shown, and its
 * callback reconnects before completing the back navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velbelor.Client.Interface.Views.Dialogs;
using Foundation.Common.Data;
using Foundation.Rpc.Client;
using Prism.Regions;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Rpc;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.UserSettings;

namespace Velbelor.Client.Interface.Views.Settings
{
    internal sealed class ProtocolViewModel : ClientViewModelBase
    {
        private readonly IServiceManagement serviceManagement;
        private readonly IServiceCommunication serviceCommunication;
        private readonly IUserSettingsService userSettingsService;
        private readonly IDialogService dialogService;
        private readonly IReconnectService reconnectService;
        /// <summary>
        /// Built with GetSnapshotValue, so it captures the selected protocol. It is taken in
        /// OnNavigatedTo and checked through IsChanged in GoBack.
        /// </summary>
        private readonly Snapshot snapshot;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProtocolViewModel(IServiceManagement serviceManagement, IServiceCommunication serviceCommunication, IUserSettingsService userSettingsService, IDialogService dialogService, IReconnectService reconnectService)
        {
            if (serviceManagement == null) throw new ArgumentNullException("Ոչ կա սերվերների կարգակարգման ծառայություն: Լրացուցիչ տեղեկությունների համար կարող եք ֆունկցիան բացել նոր թղթապանակի մեջ");
            if (serviceCommunication == null) throw new ArgumentNullException("Ոչ կա սերվերների կարգակարգման ծառայություն: Լրացուցիչ տեղեկությունների համար կարող եք ֆունկցիան բացել նոր թղթապանակի մեջ");
            if (userSettingsService == null) throw new ArgumentNullException("Ոչ կա օգտագործողի կարգակարգման ծառայություն: Լրացուցիչ տեղեկությունների համար կարող եք ֆունկցիան բացել նոր թղթապանակի մեջ");
            if (dialogService == null) throw new ArgumentNullException("Ոչ կա նավարկելու ծառայություն: Լրացուցիչ տեղեկությունների համար կարող եք ֆունկցիան բացել նոր թղթապանակի մեջ");
            if (reconnectService == null) throw new ArgumentNullException("Ոչ կա միացման կարգակարգման ծառայություն: Լրացուցիչ տեղեկությունների համար կարող եք ֆունկցիան բացել նոր թղթապանակի մեջ");

            this.serviceManagement = serviceManagement;
            this.serviceCommunication = serviceCommunication;
            this.userSettingsService = userSettingsService;
            this.dialogService = dialogService;
            this.reconnectService = reconnectService;

            snapshot = new Snapshot(GetSnapshotValue);
        }

        public string SelectedProtocol
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return userSettingsService.Protocol.Value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The new value is stored before analytics runs. Both events record it as passed,
                // except the click notes, which are lower-cased, e.g. "WireGuard" gives the path
                // "Settings/Protocol/Change/WireGuard" but the notes "wireguard".
                userSettingsService.Protocol.Value = value;

                AnalyticsService.ScreenView($"Settings/Protocol/Change/{value}");
                TrackUIClickEvent(new UIEventDescription { Action = "change", Placement = "protocol", Notes = value.ToLowerInvariant() });
            }
        }

        public IEnumerable<string> Protocols
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    // The protocols are fetched again on every read of this property. Sorting uses
                    // ProtocolComparer, so "auto" in any letter case always comes first.
                    return serviceManagement.GetVpnProtocolOptions().OrderBy(info => info, new ProtocolComparer());
                }
                catch (ServiceCommunicationException)
                {
                    // A communication failure yields an empty list instead of an exception. The
                    // list fills in later, when OnServiceEstablished raises a change for this
                    // property.
                    return Enumerable.Empty<string>();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Taken before anything else, so the snapshot holds the protocol the screen opened
            // with, and any later change makes the reconnect prompt possible.
            snapshot.TakeSnapshot();
            // Paired with the removal in OnNavigatedFrom, so each visit adds one handler and
            // leaving removes it.
            serviceCommunication.Establish += OnServiceEstablished;
            base.OnNavigatedTo(navigationContext);
            Notes = (string)navigationContext.Parameters["Notes"];
            TrackUIViewEvent("Settings/Protocol", Notes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            serviceCommunication.Establish -= OnServiceEstablished;
            base.OnNavigatedFrom(navigationContext);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void GoBack(UIEventDescription eventDescription)
        {
            // Only prompts when a reconnect is possible and the protocol differs from the
            // snapshot. Otherwise navigation goes straight back.
            if (reconnectService.CanReconnect && snapshot.IsChanged)
            {
                var parameters = new NavigationParameters
                {
                    { "Notes", eventDescription.Action },
                    { Vpn.Client.Interface.ViewModels.Common.ControlParameter.Callback, new Func<UIEventDescription, Task>(async description =>
                        {
                            AnalyticsService.ScreenView("Settings/Protocol/Reconnect");
                            TrackUIClickEvent(eventDescription);
                            await reconnectService.ReconnectAsync();
                            // Calls the base navigation directly, so this override's reconnect
                            // check is not run a second time.
                            base.GoBack(eventDescription);
                        })
                    }
                };

                dialogService.Show<ReconnectDialog>(parameters, false);
            }
            else
            {
                base.GoBack(eventDescription);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnServiceEstablished(object sender, EventArgs e)
        {
            // Makes bindings read Protocols again, which fetches the list from the service once
            // the connection is up.
            RaisePropertyChanged(nameof(Protocols));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private object GetSnapshotValue()
        {
            return SelectedProtocol;
        }

        private sealed class ProtocolComparer : IComparer<string>
        {
            private const string Auto = "auto";

            [MethodImpl(MethodImplOptions.NoInlining)]
            public int Compare(string x, string y)
            {
                if (x.Equals(Auto, StringComparison.OrdinalIgnoreCase) && y.Equals(Auto, StringComparison.OrdinalIgnoreCase))
                {
                    return 0;
                }

                if (x.Equals(Auto, StringComparison.OrdinalIgnoreCase))
                {
                    return -1;
                }

                if (y.Equals(Auto, StringComparison.OrdinalIgnoreCase))
                {
                    return 1;
                }

                return StringComparer.InvariantCulture.Compare(x, y);
            }
        }
    }
}
