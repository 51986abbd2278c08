/*
 * Runs VPN connects and disconnects on background tasks through one shared instance, and records
 * the reason and time of the last user connect and disconnect. Connect stores the reason and
 * timestamp, then DoConnectInternal points the RAS layer at the selected server's host, drops any
 * existing link and connects with the configured VPN type. A false result or an exception is
 * logged to both logs, and the connection page view model is reset to an unchecked button and the
 * Disconnected state. Disconnect hands back its task so callers can wait for the RAS disconnect to
 * finish.
 */
using System;
using System.Threading.Tasks;
using ComLib;
using BraroTor.Client.Common;
using BraroTor.Client.Common.Helpers;
using GardeRo.Localization;
using GardeRo.ViewModel;

namespace GardeRo.Helpers
{
    public class ConnectionHelper
    {
        public enum ConnectReason
        {
            User, Fallback, Reconnect
        }

        /// <summary>
        /// Created lazily by the Instance getter.
        /// </summary>
        private static ConnectionHelper _instance;
        public ConnectReason LastConnectReason = ConnectReason.User;
        public DateTime LastUserConnectAttempt;
        public DateTime LastUserDisconnectAttempt;
        
        public ConnectionHelper()
        {
            // Both timestamps start at 1 January 1970, so until the first attempt they compare as
            // earlier than any DateTime.Now value.
            LastUserConnectAttempt = new DateTime(1970, 1, 1);
            LastUserDisconnectAttempt = new DateTime(1970, 1, 1);
        }


        /// <summary>
        /// The first read creates the instance, and every later read returns that same object.
        /// </summary>
        public static ConnectionHelper Instance
        {
            get {
                if (_instance == null)
                    _instance = new ConnectionHelper();
                return _instance;
            }
        }

        /// <summary>
        /// Returns as soon as the background task is queued, so success or failure shows up later
        /// only through the view model and the logs.
        /// </summary>
        public void Connect(ConnectReason lastConnectReason)
        {
            LastConnectReason = lastConnectReason;
            
            GlobalLog.Instance.WriteToLog("Connected command called");
            LastUserConnectAttempt = DateTime.Now;
            DoConnectInternal();
        }

        public void DoConnectInternal()
        {
            try
            {
                // This outer catch only sees errors raised while the task is being started; an
                // exception thrown inside the lambda stays in the task, so the lambda needs its
                // own catch to reset the UI.
                Task.Factory.StartNew(() =>
                                          {
                                              try
                                              {
                                                  // The server host is set before anything else so
                                                  // that the Connect call below dials the currently
                                                  // selected server.
                                                  RasHelper.Instance.UpdateServer(GlobalInfo.Settings.SelectedServer.Host);
                                                  // Any existing link is dropped first, so a reconnect
                                                  // or fallback always starts from a disconnected RAS
                                                  // state.
                                                  RasHelper.Instance.Disconnect();

                                                  // A false return is a failure without an exception,
                                                  // so it gets the same UI reset as the catch blocks.
                                                  if (!RasHelper.Instance.Connect(GlobalInfo.Settings.VpnType))
                                                  {
                                                      GlobalLog.Instance.WriteToLog(XamlLocalization.Dynamic["ERROR_Connecting_VPN"] + @" Unable to connect!", LogLevel.Error);
                                                      vpnlib.GlobalLog.LogMessage("Unable to connect with VPN Protocol: " + GlobalInfo.Settings.VpnType, LogLevel.Error);
                                                      MainViewConnectionPageViewModel.Instance.ConnectionButtonChecked = false;
                                                      MainViewConnectionPageViewModel.Instance.CurrentConnectionState =
                                                          MainViewConnectionPageViewModel.ConnectionStateExtended.Disconnected;
                                                  }
                                              }
                                              catch (Exception x)
                                              {
                                                  vpnlib.GlobalLog.LogMessage("Unable to connect with VPN Protocol: " + GlobalInfo.Settings.VpnType + " Exception: " + x.ToString(), LogLevel.Error);
                                                  vpnlib.GlobalLog.LogException(x, LogLevel.Error);
                                                  MainViewConnectionPageViewModel.Instance.ConnectionButtonChecked = false;
                                                  GlobalLog.Instance.WriteToLog(XamlLocalization.Dynamic["ERROR_Connecting_VPN"] + x.Message, LogLevel.Error);
                                                  MainViewConnectionPageViewModel.Instance.CurrentConnectionState =
                                                      MainViewConnectionPageViewModel.ConnectionStateExtended.Disconnected;
                                              }
                                          });
            }
            catch (Exception x)
            {
                vpnlib.GlobalLog.LogMessage("Unable to connect with VPN Protocol: " + GlobalInfo.Settings.VpnType + " Exception: " + x.ToString(), LogLevel.Error);
                vpnlib.GlobalLog.LogException(x, LogLevel.Error);
                MainViewConnectionPageViewModel.Instance.ConnectionButtonChecked = false;
                GlobalLog.Instance.WriteToLog(XamlLocalization.Dynamic["ERROR_Connecting_VPN"] + x.Message, LogLevel.Error);
                MainViewConnectionPageViewModel.Instance.CurrentConnectionState =
                    MainViewConnectionPageViewModel.ConnectionStateExtended.Disconnected;
            }
        }

        /// <summary>
        /// The timestamp is taken inside the task, so it records when the disconnect actually runs
        /// and not when this method was called. Exceptions are logged and swallowed, so the
        /// returned task always completes without a fault.
        /// </summary>
        internal Task Disconnect(VPNConnectionDisconnectReason reason)
        {
            return Task.Factory.StartNew(() =>
                                             {
                                                 try
                                                 {
                                                     GlobalLog.Instance.WriteToLog("Disconnect function called");
                                                     LastUserDisconnectAttempt = DateTime.Now;

                                                     RasHelper.Instance.Disconnect(reason);
                                                 }
                                                 catch (Exception x)
                                                 {
                                                     GlobalLog.Instance.WriteToLog(x.Message, LogLevel.Error);
                                                     vpnlib.GlobalLog.LogMessage("Unable to disconnect " + x.ToString(), LogLevel.Error);
                                                     vpnlib.GlobalLog.LogException(x, LogLevel.Error);
                                                 }

                                             });
        }
    }
}
