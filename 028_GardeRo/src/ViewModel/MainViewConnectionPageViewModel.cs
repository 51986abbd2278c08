/*
 * Backs the connection page as a lazily created singleton view model that mirrors the VPN
 * connection state, public IP, server list and account traffic and plan into bindable properties.
 * The constructor hooks events from RasHelper and the API instance, so state changes, IP refreshes
 * and server-list refreshes arrive through OnVPNConnectionStateChanged, OnIpAddressUpdate and
 * OnVPNServersUpdate. InitUIData prepares the phonebook, reflects an existing connection or starts
 * auto-connect, and subscribes to traffic updates. UpdateUserData fetches the account, caches it
 * in lastAPIInfo for the traffic handler, picks the blocking overlay and schedules expiry and
 * traffic warnings, and RefreshTrafficFromAPI repeats that on a plan-dependent interval. Commands
 * drive ConnectionHelper, and the SelectedServer setter either persists a choice or reverts a
 * refused one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using BraroTor.Client.Common;
using BraroTor.Client.Common.API;
using BraroTor.Client.Common.Helpers;
using BraroTor.Client.Common.Services;
using ComLib;
using GardeRo.Commands;
using GardeRo.Localization;
using GardeRo.Providers;
using GardeRo.UI.Pages;
using GardeRo.Helpers;
using Color = System.Drawing.Color;

namespace GardeRo.ViewModel
{
    public class MainViewConnectionPageViewModel : ViewModelBase
    {
        #region Declarations
        /// <summary>
        /// Guards InitUIData so repeated calls do nothing unless forceReload is passed.
        /// </summary>
        private bool isInited = false;
        private static MainViewConnectionPageViewModel _instance = null;

        private ICommand _toggleButtonCheckCommand;
        private ICommand _extendGetPremiumCommand;
        private ICommand _connectCommand;
        private ICommand _disconnectCommand;
        private ConnectionStateExtended _currentConnectionState;
        private bool _connectionButtonChecked;
        private ObservableCollection<VPNServerVM> _serverList;
        private string _ipAddress;
        private string _package;
        private VPNServerVM _selectedServer;
        private IPStatus _ipConnectionStatus;
        private int _trafficUsed;
        private string _trafficAvailableText;

        /// <summary>
        /// Creates the single instance on first access. Because the constructor subscribes to
        /// events, creating it also starts receiving connection, IP and server-list updates.
        /// </summary>
        public static MainViewConnectionPageViewModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MainViewConnectionPageViewModel();
                return _instance;
            }
        }

        public MainViewConnectionPage ConnectionPage;

        /// <summary>
        /// Private so that only Instance can construct it. The three subscriptions are never
        /// removed and live as long as the singleton.
        /// </summary>
        private MainViewConnectionPageViewModel() 
        {
            RasHelper.Instance.ConnectionStateChanged += OnVPNConnectionStateChanged;
            GlobalInfo.APIInstance.IPAddressUpdated += OnIpAddressUpdate;
            GlobalInfo.APIInstance.VPNServersUpdated += OnVPNServersUpdate;
        }

        /// <summary>
        /// Holds the account from the last successful UpdateUserData. It stays null until then, and
        /// ConnectionOnTrafficUpdated ignores every traffic event while it is null.
        /// </summary>
        API_UserInfo lastAPIInfo = null;

        /// <summary>
        /// With forceReload false, only the first call does any work. A second call with
        /// forceReload true runs the whole body again, including the subscription below.
        /// </summary>
        public void InitUIData(bool forceReload = false)
        {
            if (isInited && !forceReload) return;
            isInited = true;

            GlobalLog.Instance.WriteToLog("Main Form: Init UI Data begin", LogLevel.Debug);

            GlobalLog.Instance.WriteToLog("Main Form Init: Initialising RasHelper", LogLevel.Debug);
            RasHelper.Instance.InitializePhonebook();
            // The result chooses the branch below: either show the page as already connected, or
            // consider auto-connect.
            var hasActiveConnection = RasHelper.Instance.HasActiveConnection();
            GlobalLog.Instance.WriteToLog("Main Form Init: Has Active Connection? " + hasActiveConnection, LogLevel.Debug);

            ServiceInterface.Instance.Connection.TrafficUpdated += ConnectionOnTrafficUpdated; // WARNING: Registering Duplicates

            GlobalLog.Instance.WriteToLog("Main Form Init: Grabbing RAS Servers", LogLevel.Debug);
            if (hasActiveConnection)
            {
                GlobalLog.Instance.WriteToLog(string.Format(XamlLocalization.Dynamic["UI_ConnectionPage_ActiveConnectionFound"], "VPNConnection"),
                    LogLevel.Info);

                // ConnectionButtonChecked is a plain field with no change notification, so this
                // only changes what the next read of the property returns.
                ConnectionButtonChecked = true;
                IpConnectionStatus = IPStatus.VPNIP;


                // Resubscribe to update if still connected to vpn
                RasHelper.Instance.SetConnectedForce();

                Global.MainWindow.SetTrayConnected();
            }
            else
            {
                Global.MainWindow.SetTrayDisconnected();
                // Auto-connect runs only when the setting is on. If connecting is not yet allowed,
                // the else-if branch defers it instead of dropping it.
                if (GlobalInfo.Settings.ConnectAfterStart && GlobalInfo.AllowedToConnect)
                {
                    GlobalLog.Instance.WriteToLog("Main Form Init: Performing Autoconnect", LogLevel.Debug);
                    ConnectionHelper.Instance.Connect(ConnectionHelper.ConnectReason.User);
                }
                else if (GlobalInfo.Settings.ConnectAfterStart && !GlobalInfo.AllowedToConnect)
                {
                    // Polls AllowedToConnect every 200 ms on a pool thread and connects once it
                    // turns true. If it never does, the loop keeps running.
                    Task.Factory.StartNew(() =>
                    {
                        while (!GlobalInfo.AllowedToConnect)
                        {
                            Thread.Sleep(200);
                        }
                        GlobalLog.Instance.WriteToLog("Main Form Init: Performing Autoconnect", LogLevel.Debug);
                        ConnectionHelper.Instance.Connect(ConnectionHelper.ConnectReason.User);
                    });
                }
            }
        }
        /// <summary>
        /// Turns the service's live byte counters into the remaining-traffic percentage and text.
        /// Example: 3,500,000 bytes in gives 3 MB and 2,500,000 bytes out gives 2 MB, because each
        /// direction is divided down separately with integer division. With BwAvailable 20 that
        /// makes combined 5, TrafficUsed (1 - 5/20) * 100 = 75 and the text "15 MB (75 %)".
        /// </summary>
        private void ConnectionOnTrafficUpdated(object sender, TrafficUpdatedEventArgs trafficUpdatedEventArgs)
        {
            if (lastAPIInfo == null) return;

            ulong trafficCombined = trafficUpdatedEventArgs.TrafficInfo.CurrentTrafficIn / 1024 / 1024 + trafficUpdatedEventArgs.TrafficInfo.CurrentTrafficOut / 1024 / 1024;

            // Clamps usage to the allowance so the remaining amount and the percentage never go
            // below zero.
            if (trafficCombined > (ulong)lastAPIInfo.BwAvailable)
                trafficCombined = (ulong)lastAPIInfo.BwAvailable;

            // Despite its name, TrafficUsed receives the percentage still available, the same as
            // in UpdateUserData.
            TrafficUsed = (int)((1 - (double)trafficCombined / lastAPIInfo.BwAvailable) * 100);
            TrafficAvailableText = $"{(ulong)lastAPIInfo.BwAvailable - trafficCombined} MB ({TrafficUsed} %)";

            // A BwAvailable of -1 stands for an unlimited allowance. The values set above are then
            // replaced with 100 and the infinity sign.
            if (lastAPIInfo.BwAvailable == -1)
            {
                TrafficUsed = 100;
                TrafficAvailableText = $"∞";
            }
        }

        /// <summary>
        /// Returns three tasks that are created but not started, so the caller must start them. The
        /// first blocks on UpdateUserData's already running task. The other two report whether the
        /// server-list refresh and the IP refresh succeeded; the IP task counts any non-null result
        /// as success.
        /// </summary>
        public Task<bool>[] GetUpdateUserIPNetworkTasks()
        {
            Task<bool>[] tasks =
            {
                new Task<bool>(() => {var erg = UpdateUserData().Result; return erg;}),
                new Task<bool>(() => {var erg = GlobalInfo.APIInstance.RefreshServerList(); return erg;}),
                new Task<bool>(() =>
                {
                    var ipAddress = GlobalInfo.APIInstance.RefreshIP();
                    return ipAddress != null;
                })
            };

            return tasks;
        }

        /// <summary>
        /// The returned task is already started. It yields false when there is no token, no user,
        /// or the API is not a LorlaVikPLoginAPI.
        /// </summary>
        public Task<bool> UpdateUserData()
        {
            // Runs on a pool thread after Start below. It returns true only after the user,
            // overlay and warning scheduling steps have all been processed.
            Task<bool> updateTask = new Task<bool>(() =>
            {
                // Without a stored token no account request is made, and lastAPIInfo keeps its
                // previous value.
                if (String.IsNullOrEmpty(GlobalInfo.Settings.Token))
                    return false;
                var user = GlobalInfo.APIInstance.User();

                if (user == null)
                    return false;

                lastAPIInfo = user;

                // Seeds the traffic monitor with the usage the account already reports, converted
                // from MB to bytes and counted as incoming. Example: Bw 250 gives 262,144,000
                // bytes. Later traffic events add to this offset, so ConnectionOnTrafficUpdated
                // shows account-wide usage rather than only this session's.
                ServiceInterface.Instance.Configuration
                    .SetMonitorOffset(new TrafficInfo()
                    {
                        AddedTrafficSinceLastUpdateIn = 0,
                        AddedTrafficSinceLastUpdateOut = 0,
                        CurrentTrafficIn = (ulong)lastAPIInfo.Bw * 1024 * 1024,
                        CurrentTrafficOut = 0
                    });

                UserInfoBarViewModel.Instance.LoggedInUsername = user.Username;

                if (user.BwAvailable != -1)
                {
                    // Clamps Bw in place on the user object. The overlay checks below then treat
                    // exceeded and exactly used-up traffic the same way, through Bw ==
                    // BwAvailable. Example: Bw 250 and BwAvailable 1000 give (1 - 0.25) * 100 = 75
                    // and "750 MB (75 %)".
                    if (user.Bw > user.BwAvailable)
                        user.Bw = user.BwAvailable;

                    TrafficUsed = (int)((1 - (double)user.Bw / user.BwAvailable) * 100);
                    TrafficAvailableText = $"{user.BwAvailable - user.Bw} MB ({TrafficUsed} %)";
                }
                else
                {
                    TrafficUsed = 100;
                    TrafficAvailableText = $"∞";
                }
                // Stored upper-cased; ConnectCommand lower-cases it again before comparing with
                // "free".
                Package = user.Type.ToUpper();

               
                LorlaVikPLoginAPI lAPI = GlobalInfo.APIInstance as LorlaVikPLoginAPI;
                if (lAPI == null)
                {
                    GlobalLog.Instance.WriteToLog("Couldn't cast LoginAPI", LogLevel.Error);
                    return false;
                }
                #region overlaystate
                // Checked in order, and the first match wins. A plan-less premium account gets the
                // premium-expired overlay. A plan-less free account that still has traffic left
                // gets the free-expired overlay. A free account whose clamped usage equals its
                // allowance gets the traffic-used overlay. Any of the three also drops an active
                // or pending connection.
                if ((lAPI.IsUserNoplan && user.Type == "premium"))
                {
                    MainViewParentViewModel.Instance.OverlayState = MainViewParentViewModel.OverlayVisibilityState.PremiumAccountExpiredOverlay;
                    DisconnectUserIfConnected();
                }
                else if ((lAPI.IsUserNoplan && user.Type == "free") && user.BwAvailable > user.Bw)
                {
                    MainViewParentViewModel.Instance.OverlayState = MainViewParentViewModel.OverlayVisibilityState.FreeAccountExpiredOverlay;
                    DisconnectUserIfConnected();
                }
                else if (user.Type == "free" && user.BwAvailable == user.Bw)
                {
                    MainViewParentViewModel.Instance.OverlayState = MainViewParentViewModel.OverlayVisibilityState.FreeTrafficUsedOverlay;
                    DisconnectUserIfConnected();
                }
                else
                {
                    MainViewParentViewModel.Instance.OverlayState = MainViewParentViewModel.OverlayVisibilityState.None;
                }
                #endregion


                // Makes sure the dictionary exists before the delayed task below reads and writes
                // its keys.
                if (GlobalInfo.Settings.NotificationsShown == null)
                {
                    GlobalInfo.Settings.NotificationsShown = new Dictionary<string, string>();
                    Settings.SaveSettings();
                }
                // The expiry is parsed here on the pool thread. A value DateTime.Parse cannot read
                // throws, which faults this task instead of returning a result.
                var expireDate = DateTime.Parse(user.ExpiresAt);


                // Waits 3 seconds, then does its work on the UI thread through Dispatcher.Invoke,
                // because it creates and shows dialog windows. At most one dialog is shown per
                // run: each branch that shows one returns.
                Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(3000);
                        Global.MainWindow.Dispatcher.Invoke(() =>
                        {
                            GardeRo.UI.Windows.ExpireTrafficWarning warning = null;
                            var remain = expireDate.Subtract(DateTime.Now);
                            // The 2-day window is (0, 2] days left. Example: 1.5 days left passes,
                            // and the dialog is told (int)1.5 + 1 = 2 days.
                            if (remain.TotalDays <= 2 && remain.TotalDays > 0)
                            {
                                if (!GlobalInfo.Settings.NotificationsShown.ContainsKey("2dayexpire") || String.IsNullOrEmpty(GlobalInfo.Settings.NotificationsShown["2dayexpire"]))
                                {
                                    // Marking the 10-day flag as well keeps the 10-day warning
                                    // from appearing after the 2-day one in the same period.
                                    GlobalInfo.Settings.NotificationsShown["10dayexpire"] = "shown";
                                    GlobalInfo.Settings.NotificationsShown["2dayexpire"] = "shown";
                                    Settings.SaveSettings();
                                    warning = new GardeRo.UI.Windows.ExpireTrafficWarning();
                                    warning.SetDaysPercentage(-1, (int)expireDate.Subtract(DateTime.Now).TotalDays + 1, user.Type.ToLower() == "premium");
                                    DialogHelper.ShowDialog(warning);
                                    return;
                                }
                            }
                            else
                            {
                                // Outside the 2-day window the flag is cleared, so the warning can
                                // appear again the next time the window is entered.
                                GlobalInfo.Settings.NotificationsShown["2dayexpire"] = "";
                                Settings.SaveSettings();
                            }
                            // Reached only when the 2-day branch showed nothing. Its window is (0,
                            // 10] days, and its flag is reset in the same way when outside that
                            // window.
                            if (remain.TotalDays <= 10 && remain.TotalDays > 0)
                            {
                                if (!GlobalInfo.Settings.NotificationsShown.ContainsKey("10dayexpire") || String.IsNullOrEmpty(GlobalInfo.Settings.NotificationsShown["10dayexpire"]))
                                {
                                    GlobalInfo.Settings.NotificationsShown["10dayexpire"] = "shown";
                                    Settings.SaveSettings();
                                    warning = new GardeRo.UI.Windows.ExpireTrafficWarning();
                                    warning.SetDaysPercentage(-1, (int)expireDate.Subtract(DateTime.Now).TotalDays + 1, user.Type.ToLower() == "premium");
                                    DialogHelper.ShowDialog(warning);
                                    return;
                                }
                            }
                            else
                            {
                                GlobalInfo.Settings.NotificationsShown["10dayexpire"] = "";
                                Settings.SaveSettings();
                            }

                            // Percentage of the allowance still left, using the clamped Bw.
                            // Example: Bw 900 and BwAvailable 1000 give 10, which is at or below
                            // 20, so a free account gets the traffic warning once.
                            int trafficPercentLeft = (int)((1.0 - ((double)user.Bw / (double)user.BwAvailable)) * 100);
                            if (user.Type.ToLower() == "free" && trafficPercentLeft <= 20)
                            {
                                if (!GlobalInfo.Settings.NotificationsShown.ContainsKey("20traffic") || String.IsNullOrEmpty(GlobalInfo.Settings.NotificationsShown["20traffic"]))
                                {
                                    GlobalInfo.Settings.NotificationsShown["20traffic"] = "shown";
                                    Settings.SaveSettings();
                                    warning = new GardeRo.UI.Windows.ExpireTrafficWarning();
                                    warning.SetDaysPercentage(trafficPercentLeft, -1, user.Type.ToLower() == "premium");
                                    DialogHelper.ShowDialog(warning);
                                }
                            }
                            else if (((double)user.Bw / (double)user.BwAvailable) * 100 > 25)
                            {
                                GlobalInfo.Settings.NotificationsShown["20traffic"] = "";
                                Settings.SaveSettings();
                            }
                        });
                    });

                // VeryFirstUserInfo serves as the baseline plan. When the plan has changed and no
                // VPN is up, settings are reset, the upgrade text and server list are refreshed,
                // and this user becomes the new baseline. While connected, the check simply
                // repeats on the next call.
                if (lAPI.VeryFirstUserInfo.Type != user.Type && !RasHelper.Instance.IsConnectedToVPN())
                {
                    //WE HAVE CHANGE PACKAGE TO FREE/PREMIUM 
                    MainViewSettingsPageViewModel.ReinitSettings();
                    this.OnPropertyChanged("UpgradeText");
                    lAPI.RefreshServerList();
                    lAPI.VeryFirstUserInfo = user;
                }

                return true;
            });
                
            // Started before being returned, so callers may use Result or ignore the task.
            updateTask.Start();
            return updateTask;
        }

        /// <summary>
        /// This fires for any state other than Disconnected, so a connection that is still being
        /// set up is also dropped.
        /// </summary>
        private void DisconnectUserIfConnected()
        {
            if (RasHelper.Instance.CurrentState != ConnectionState.Disconnected)
            {
                GlobalLog.Instance.WriteToLog("Disconnecting user because he ran out of traffic/membership", LogLevel.Warning);
                ConnectionHelper.Instance.Disconnect(VPNConnectionDisconnectReason.Normal);
            }
        }

        /// <summary>
        /// Starts a background loop that never ends and keeps calling UpdateUserData without
        /// waiting for it. Until a username and a baseline user exist, it only sleeps for 1 second
        /// at a time.
        /// </summary>
        public Task RefreshTrafficFromAPI()
        {
            Task refreshTask = new Task(() =>
            {
                while (true)
                {
                    if (GlobalInfo.Settings.Username != null && (GlobalInfo.APIInstance as LorlaVikPLoginAPI).VeryFirstUserInfo != null)
                    {
                        // Refreshes only while a connection is not fully disconnected or while the
                        // main window is visible. Otherwise it just sleeps.
                        if (RasHelper.Instance.CurrentState != ConnectionState.Disconnected || !Global.MainWindow.IsHidden())
                        {
                            UpdateUserData();
                        }
                        // The interval depends on the baseline plan: premium waits 30 minutes,
                        // free while not disconnected waits 1 minute, and everything else waits 30
                        // seconds.
                        if ((GlobalInfo.APIInstance as LorlaVikPLoginAPI).VeryFirstUserInfo.Type.ToLower() == "premium")
                        {

                            Thread.Sleep(1800000);
                        }
                        else if ((GlobalInfo.APIInstance as LorlaVikPLoginAPI).VeryFirstUserInfo.Type.ToLower() == "free" && RasHelper.Instance.CurrentState != ConnectionState.Disconnected)
                        {

                            Thread.Sleep(60000);
                        }
                        else
                            Thread.Sleep(30000);
                    }
                    else
                        Thread.Sleep(1000);
                }
            });
            refreshTask.Start();
            return refreshTask;
        }

        /// <summary>
        /// Rebuilds ServerList from the API's servers. Free-plan servers come first and premium
        /// ones after, each group sorted by name. ServerList changes go through the main window's
        /// Dispatcher, so they run on the UI thread that the bound control uses.
        /// </summary>
        private void OnVPNServersUpdate()
        {
            if (ServerList == null)
                ServerList = new ObservableCollection<VPNServerVM>();

            Global.MainWindow.Dispatcher.Invoke(() => ServerList.Clear());
            int servercount = 0;

            Dictionary<string, LorlaVikPLoginAPI.VPNServerInfoExtended> servers = new Dictionary<string, LorlaVikPLoginAPI.VPNServerInfoExtended>();
            Dictionary<string, LorlaVikPLoginAPI.VPNServerInfoExtended> premiumServers = new Dictionary<string, LorlaVikPLoginAPI.VPNServerInfoExtended>();
            foreach (KeyValuePair<string, VPNServerInfo> server in GlobalInfo.APIInstance.VPNServers)
            {
                // Any plan other than "free" falls into the premium group. Keys are unique because
                // they come from one dictionary.
                if ((server.Value as LorlaVikPLoginAPI.VPNServerInfoExtended).Plan == "free")
                    servers.Add(server.Key, server.Value as LorlaVikPLoginAPI.VPNServerInfoExtended);
                else
                    premiumServers.Add(server.Key, server.Value as LorlaVikPLoginAPI.VPNServerInfoExtended);
            }

            #region order servers
            // Order Dictionaries by "Key" attribute
            var orderedServers = servers.OrderBy(m => m.Key);
            var orderedPremiumServers = premiumServers.OrderBy(m => m.Key);

            // Free servers at front
            Dictionary<string, LorlaVikPLoginAPI.VPNServerInfoExtended> ordered = new Dictionary<string, LorlaVikPLoginAPI.VPNServerInfoExtended>();
            foreach (KeyValuePair<string, LorlaVikPLoginAPI.VPNServerInfoExtended> k in orderedServers)
            {
                ordered.Add(k.Key, k.Value);
            }
            foreach (KeyValuePair<string, LorlaVikPLoginAPI.VPNServerInfoExtended> k in orderedPremiumServers)
            {
                ordered.Add(k.Key, k.Value);
            }
            #endregion

            foreach (var server in ordered)
            {
                
                var extended = server.Value;
                // Skips entries whose value is not the extended server type, because the as casts
                // above yield null for them.
                if (extended == null)
                    continue;
                var temp = new API_NetworkInfo
                {
                    DisplayName = server.Key,
                    Flag = extended.Country,
                    HostName = extended.Host,
                };

                // A free-plan server is always usable. A premium account can use every server.
                bool canUseServer = extended.Plan == "free";
                //if premium user
                if (GlobalInfo.APIInstance.UserAccountType.ToLower() == "premium")
                    canUseServer = true;
                temp.CanUse = canUseServer;

                Global.MainWindow.Dispatcher.Invoke(() => this.ServerList.Add(new VPNServerVM(temp)));


                servercount++;
            }
            // Reads the first and last entries, so at least one server must have been added above.
            ServerList[0].IsFirstItem = true;
            ServerList[ServerList.Count-1].IsLastItem = true;
            #region default_server_selection

            // Restores the saved server as the selection, but only while no VPN is up.
            // Dispatcher.Invoke blocks until the assignment has run, so the captured loop variable
            // i still holds the intended index.
            for (int i = 0; i < ServerList.Count; i++)
            {
                if(ServerList[i].Server.HostName == GlobalInfo.Settings.SelectedServer.Host && !RasHelper.Instance.IsConnectedToVPN()) {
                        Global.MainWindow.Dispatcher.Invoke(() => SelectedServer = ServerList[i]);
                }
            }

            // The tray menu receives a snapshot list, not the live collection.
            Global.MainWindow.FillTrayServerList(ServerList.ToList());
            #endregion

            // The list may have been rebuilt after a plan change, so the plan-dependent button
            // text is re-evaluated.
            OnPropertyChanged("UpgradeText");
        }

        /// <summary>
        /// Copies the API's current address. It is shown as a VPN address only while the page's own
        /// state is Connected.
        /// </summary>
        private void OnIpAddressUpdate()
        {
            IpAddress = GlobalInfo.APIInstance.IPAddress;

            if (CurrentConnectionState == ConnectionStateExtended.Connected)
                IpConnectionStatus = IPStatus.VPNIP;
            else
                IpConnectionStatus = IPStatus.NormalIP;

        }

        /// <summary>
        /// Lets callers set an address known to belong to the VPN without asking the API.
        /// </summary>
        public void UpdateVpnIpAddress(string ip)
        {
            IpAddress = ip;
            IpConnectionStatus = IPStatus.VPNIP;
        }

        /// <summary>
        /// Fire-and-forget refresh of the public IP. The result is discarded here, and failures are
        /// only logged as warnings.
        /// </summary>
        private void UpdateIP()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    API_IPInfo ipInfo = GlobalInfo.APIInstance.RefreshIP();
                }
                catch (Exception exc)
                {
                    vpnlib.GlobalLog.LogMessage("Error Updating IP : " + exc.Message, LogLevel.Warning, true);
                    vpnlib.GlobalLog.LogException(exc, LogLevel.Warning, true);
                }
            });
        }
        #endregion

        #region Commands
        /// <summary>
        /// Every member except Paused must keep the same name as a ComLib ConnectionState member,
        /// because OnVPNConnectionStateChanged maps states by name with Enum.TryParse. Paused is
        /// what unmatched names map to.
        /// </summary>
        public enum ConnectionStateExtended
        {
            Disconnected,
            Connecting,
            Connected,
            Disconnecting,
            Paused
        }
        /// <summary>
        /// Built once and cached. While Paused, a press stops the reconnect attempts and shows
        /// disconnected. While the connection is Disconnected or Disconnecting, a press connects;
        /// in any other state it disconnects.
        /// </summary>
        public ICommand ToggleButtonCheckCommand
        {
            get
            {
                if (_toggleButtonCheckCommand == null)
                {
                    _toggleButtonCheckCommand = new DelegateCommand(() =>
                                                                        {
                                                                            if (CurrentConnectionState == ConnectionStateExtended.Paused)
                                                                            {

                                                                                ReconnectHelper.StopReconnectAttempts(true);
                                                                                CurrentConnectionState = ConnectionStateExtended.Disconnected;
                                                                                Global.MainWindow.SetTrayDisconnected();
                                                                                
                                                                            }
                                                                            else if (RasHelper.Instance.CurrentState == ConnectionState.Disconnected ||
                                                                                RasHelper.Instance.CurrentState == ConnectionState.Disconnecting)
                                                                                ConnectCommand.Execute(null);
                                                                            else
                                                                            {
                                                                                DisconnectCommand.Execute(null);
                                                                            }

                                                                        });
                }
                return _toggleButtonCheckCommand;
            }
        }

        public ICommand ExtendGetPremiumCommand
        {
            get
            {
                if (_extendGetPremiumCommand == null)
                {
                    _extendGetPremiumCommand = new DelegateCommand(() =>
                    {
                        Utility.OpenUrlWebbrowser("https://valvidex.me/pricing", "");
                    });
                }
                return _extendGetPremiumCommand;
            }
        }
        public ICommand ConnectCommand
        {
            get
            {
                if (_connectCommand == null)
                {
                    // Acts only while the connection is Disconnected or Disconnecting. It needs
                    // Package to be set by UpdateUserData and a selected server, because both are
                    // dereferenced below.
                    _connectCommand = new DelegateCommand(() =>
                                                              {
                                                                  GlobalLog.Instance.WriteToLog("User pressed connect button");

                                                                  if (RasHelper.Instance.CurrentState == ConnectionState.Disconnected ||
                                                                      RasHelper.Instance.CurrentState == ConnectionState.Disconnecting)
                                                                  {
                                                                      // A free package on a server not marked usable gets
                                                                      // the premium dialog and no connection attempt.
                                                                      if (Package.ToLower() == "free" && !MainViewConnectionPageViewModel.Instance.SelectedServer.Server.CanUse)
                                                                      {
                                                                          GlobalLog.Instance.WriteToLog("User tried to use an premium server as free user");
                                                                          GardeRo.Helpers.DialogHelper.ShowDialog(new GardeRo.UI.Windows.PremiumAccountDialog());

                                                                      }
                                                                      else
                                                                      {

                                                                          GlobalLog.Instance.WriteToLog("Connecting internal...");
                                                                          ConnectionHelper.Instance.Connect(ConnectionHelper.ConnectReason.User);

                                                                          Instance.ConnectionButtonChecked = true;
                                                                      }

                                                                  }
                                                              });
                }
                return _connectCommand;
            }
        }

        public ICommand DisconnectCommand
        {
            get
            {
                if (_disconnectCommand == null)
                {
                    // Acts only while the connection is Connected or Connecting; in other states
                    // the press is just logged.
                    _disconnectCommand = new DelegateCommand(() =>
                    {
                        GlobalLog.Instance.WriteToLog("User pressed disconnect button");

                        if (RasHelper.Instance.CurrentState == ConnectionState.Connected ||
                            RasHelper.Instance.CurrentState == ConnectionState.Connecting)
                        {
                            ConnectionHelper.Instance.Disconnect(VPNConnectionDisconnectReason.Normal);
                            Instance.ConnectionButtonChecked = false;
                        }
                    });
                }
                return _disconnectCommand;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Maps the ComLib state to ConnectionStateExtended by name, and any unmatched name becomes
        /// Paused.
        /// </summary>
        private void OnVPNConnectionStateChanged(object sender, ComLib.ConnectionState newState)
        {
            ConnectionStateExtended connectionStateExtended;
            if (!Enum.TryParse(newState.ToString(), out connectionStateExtended))
                connectionStateExtended = ConnectionStateExtended.Paused;

            GlobalLog.Instance.WriteToLog("VPN state change: " + newState.ToString());

            // Connected is applied before the Paused check, so a Connected event always leaves the
            // Paused state. Any other event received while Paused leaves the state unchanged and
            // only shows the tray as connecting or disconnecting.
            if (newState == ComLib.ConnectionState.Connected)
            {
                CurrentConnectionState = ConnectionStateExtended.Connected;
            }

            if (CurrentConnectionState == ConnectionStateExtended.Paused)
            {
                Global.MainWindow.SetTrayConnectingDisconnecting();
            }
            else
            {
                // Outside Paused, the mapped state is taken over directly, so an unmatched ComLib
                // state moves the page into Paused here.
                CurrentConnectionState = connectionStateExtended;

                if (newState == ConnectionState.Disconnected)
                {

                    // After a disconnect the public IP is fetched again, because the VPN address
                    // no longer applies.
                    UpdateIP();
                    Global.MainWindow.SetTrayDisconnected();
                }
                if (newState == ConnectionState.Connected)
                {
                    Global.MainWindow.SetTrayConnected();
                }

                if (newState == ConnectionState.Connecting)
                {
                    Global.MainWindow.SetTrayConnectingDisconnecting();
                }
                if (newState == ConnectionState.Disconnecting)
                {
                    Global.MainWindow.SetTrayConnectingDisconnecting();
                }


            }
       
        }
        #endregion

        #region Logic
        public ConnectionStateExtended CurrentConnectionState
        {
            get { return _currentConnectionState; }
            set
            {
                _currentConnectionState = value;
                OnPropertyChanged("CurrentConnectionState");
            }
        }
        /// <summary>
        /// Unlike the other properties, it raises no PropertyChanged.
        /// </summary>
        public bool ConnectionButtonChecked
        {
            get { return _connectionButtonChecked; }
            set { _connectionButtonChecked = value; }
        }
        public ObservableCollection<VPNServerVM> ServerList
        {
            get
            {
                return _serverList;
            }
            set
            {
                _serverList = value;
                OnPropertyChanged("ServerList");
            }
        }
        public string IpAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                _ipAddress = value;
                OnPropertyChanged("IpAddress");
            }
        }
        public string Package
        {
            get
            {
                return _package;
            }
            set
            {
                _package = value;
                OnPropertyChanged("Package");
            }
        }
        /// <summary>
        /// The setter has three paths. A usable new value with an existing selection while
        /// disconnected is stored, saved to settings and announced. With an existing selection, any
        /// other value is refused and the old one is restored. With no current selection, such as
        /// the first assignment or after Reinit, the value is taken without checks.
        /// </summary>
        public VPNServerVM SelectedServer
        {
            get
            {
                return _selectedServer;
            }
            set
            {
                if (_selectedServer != null && RasHelper.Instance.CurrentState == ConnectionState.Disconnected && value != null && value.Server.CanUse)
                {
                    _selectedServer = value;
                    if (value == null) return;

                    GlobalInfo.Settings.SelectedServer = new VPNServerInfo()
                    {
                        Host = value.Server.HostName,
                        Country = value.Server.Flag
                    };
                    Settings.SaveSettings();
                    GlobalLog.Instance.WriteToLog("Changed Server Selection to: " + GlobalInfo.Settings.SelectedServer.Country);

                    OnPropertyChanged("SelectedServer");
                }
                else if (_selectedServer != null)
                {
                    // Picks the explanation: an unusable server gets the premium dialog; a usable
                    // one is refused because the connection is not disconnected.
                    if (value != null && !value.Server.CanUse)
                        DialogHelper.ShowDialog(new GardeRo.UI.Windows.PremiumAccountDialog());
                    else if (value != null)
                        DialogHelper.ShowDialog(new GardeRo.UI.Windows.SettingLockedDialog());

                    if (value != null)
                        GlobalLog.Instance.WriteToLog("Could not change Server Selection to: " + value.Server.DisplayName + "  . Reverting selection.");

                    // Clearing the field before the deferred re-assignment makes that
                    // re-assignment take the unchecked third path. That path accepts the old value
                    // and raises PropertyChanged, which moves the bound control back to it.
                    var oldValue = _selectedServer;
                    _selectedServer = null;
                    Global.MainWindow.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.SelectedServer = oldValue;
                        }));
                   
                    return;
                }
                else
                {

                    // This path updates GlobalInfo.Settings.SelectedServer but does not call
                    // SaveSettings.
                    _selectedServer = value;

                    GlobalLog.Instance.WriteToLog("Changed Server Selection to: " + GlobalInfo.Settings.SelectedServer.Country);

                    // A null value stores a fixed fallback server in settings, while the field
                    // itself stays null.
                    if (value == null)
                    {
                        GlobalLog.Instance.WriteToLog("Selected server is null. Fallback to NL", LogLevel.Warning);
                        GlobalInfo.Settings.SelectedServer = new VPNServerInfo()
                        {
                            Country = "nl",
                            Host = "nl.valvidex.me"
                        };
                    }
                    else
                    {
                        GlobalInfo.Settings.SelectedServer = new VPNServerInfo()
                        {
                            Host = value.Server.HostName,
                            Country = value.Server.Flag
                        };
                    }

                    OnPropertyChanged("SelectedServer");
                }
            }
        }

        /// <summary>
        /// Shows the Extend text for a premium account. An empty, null or other type shows Upgrade.
        /// </summary>
        public string UpgradeText
        {
            get
            {
                if (String.IsNullOrEmpty(GlobalInfo.APIInstance.UserAccountType))
                    return XamlLocalization.Dynamic["UI_ConnectionPage_Upgrade"];

                if (GlobalInfo.APIInstance.UserAccountType.ToLower() == "premium")
                {
                    return XamlLocalization.Dynamic["UI_ConnectionPage_Extend"];
                }
                else
                {
                    return XamlLocalization.Dynamic["UI_ConnectionPage_Upgrade"];
                }
            }
        }
        public IPStatus IpConnectionStatus
        {
            get
            {
                return _ipConnectionStatus;
            }
            set
            {
                _ipConnectionStatus = value;
                OnPropertyChanged("IpConnectionStatus");
            }
        }
        public int TrafficUsed
        {
            get { return _trafficUsed; }
            set
            {
                _trafficUsed = value;
                OnPropertyChanged("TrafficUsed");
            }
        }
        public string TrafficAvailableText
        {
            get { return _trafficAvailableText; }
            set
            {
                _trafficAvailableText = value;
                OnPropertyChanged("TrafficAvailableText");
            }
        }
        public enum IPStatus
        {
            NormalIP,
            VPNIP
        }
        #endregion

        /// <summary>
        /// Wraps one server entry for display. IsFirstItem and IsLastItem are set only by
        /// OnVPNServersUpdate on the first and last rows.
        /// </summary>
        public class VPNServerVM
        {
            private readonly API_NetworkInfo _server;
            private System.Drawing.Bitmap _flag;


            public bool IsFirstItem { get; set; }

            public bool IsLastItem
            {
                get;
                set;
            }

            public VPNServerVM(API_NetworkInfo server)
            {
                _server = server;
            }

            public API_NetworkInfo Server
            {
                get { return _server; }
            }

            public System.Drawing.Bitmap Flag
            {
                get
                {
                    // Loads the image for the lower-cased country code on first access and caches
                    // it. If the helper returns null, the next read tries again.
                    return _flag ?? (_flag = FlagSpriteHelper.GetFlagImage(_server.Flag.ToLower()));
                }

            }
        }
        #region static
        /// <summary>
        /// Clears the selection field so the next SelectedServer assignment takes the unchecked
        /// path. It reads _instance directly, so Instance must have been accessed before this call.
        /// </summary>
        public static void Reinit()
        {
            _instance._selectedServer = null;
        }
        #endregion

    }
}
