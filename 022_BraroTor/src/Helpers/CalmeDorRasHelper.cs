/*
 * Connection-state hooks for a RasHelper. When the network is disabled, a dialog on the UI thread
 * lets the user re-enable it, which then refreshes the IP and reconnects. Entering the connected
 * state checks the link through an API IP lookup, flushing the ARP cache and retrying once if the
 * lookup fails. A disconnect not made by the user is logged. A timeout may then move on to the
 * next fallback protocol or offer a support page. The shared state is the dialog flag here and the
 * fallback list and last-tried protocol held by the base class.
 */
using System;
using System.Collections.Generic;
using BraroTor.Client.Common.Helpers;
using System.Windows;
using BraroTor.Client.Controls.WPF;
using ComLib;
using BraroTor.Client.Common;
using BraroTor.Client.Common.API;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using BraroTor.Localization;

namespace BraroTor.Helpers
{
    class CalmeDorRasHelper : RasHelper
    {

        /// <summary>
        /// Set before dispatching and cleared only after the dialog closes, so repeat calls while
        /// it is open return early instead of stacking dialogs.
        /// </summary>
        bool _isNetworkBlockedWindowVisible = false;


        protected override void OnNetworkDisabled()
        {
            if (_isNetworkBlockedWindowVisible) { return; }

            _isNetworkBlockedWindowVisible = true;
            // Invoke runs synchronously on the UI thread, where a WPF window must be created, so
            // the calling thread waits until the dialog closes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NetworkBlockedDlg dlg = new NetworkBlockedDlg();

                    // A declined dialog leaves the network blocked and only clears the flag.
                    if (dlg.ShowDialog().Value)
                    {
                        IsNetworkBlocked = false;
                        _serviceInterface.Network.EnableNetwork();


                        // The IP fetch and the reconnect run as separate background tasks so the
                        // UI thread is not held.
                        System.Threading.Tasks.Task.Factory.StartNew(() => { Network.FetchIP(true, true); });

                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            // The 2-second wait gives the re-enabled network time before
                            // reconnecting with the configured VPN type.
                            Thread.Sleep(2000);
                            RasHelper.Instance.Connect(GlobalInfo.Settings.VpnType, true);
                        });
                    }

                    _isNetworkBlockedWindowVisible = false;

                }));
        }

        protected override void OnConnectedStateEntered()
        {
            //refresh the IP

             Task.Factory.StartNew(() =>
            {
                // The 2-second wait runs before the first IP refresh is made.
                Thread.Sleep(2000);
                API_IPInfo ip = GlobalInfo.APIInstance.RefreshIP();

                // A null result triggers one ARP flush and one retry; if the retry is also null,
                // nothing further happens and no disconnect is made.
                if (ip == null)  // maybe a cache problem
                {
                    GlobalLog.Instance.WriteToLog(XamlLocalization.Dynamic.ERROR_Connecting_API_FlushARP, LogLevel.Error);
                    _serviceInterface.Connection.FlushARPCache();

                    ip = GlobalInfo.APIInstance.RefreshIP();
                }

                // Only an actual API answer saying not connected causes the disconnect.
                if (ip != null && ip.IsConnected == false)
                {
                    GlobalLog.Instance.WriteToLog(XamlLocalization.Dynamic["UI_RasHelper_API_NotConnected"], LogLevel.Error);
                    _serviceInterface.Connection.Disconnect(VPNConnectionDisconnectReason.ConnectionMonitor);
                }

            });
        
        }

        protected override void OnDisconnectStateEntered(ConnectionStateChanged state)
        {
            // A user disconnect returns before anything is logged or prompted.
            if (state.Reason == DisconnectReason.User)
            {
                //all is ok. we are fine...
                return;
            }

            GlobalLog.Instance.WriteToLog(string.Format(XamlLocalization.Dynamic["ERROR_Connecting_To_VPN_Format"], state.ErrorCode, state.Message), LogLevel.Error);


            // Fallback applies only to a timeout that ends a connect attempt. Example: with X and
            // Y in the list and X timing out, X is removed and Y is tried next.
            if (GlobalInfo.Settings.UseFallback && CurrentState == ConnectionState.Connecting && state.NewState == ConnectionState.Disconnected && state.Reason == DisconnectReason.TimeOut)
            {
                //Unable to connect. maybe fallback...

                _fallbackProtocols.Remove(_lastTriedToConnect);
                if (_fallbackProtocols.Count == 0)
                {
                    //no more hope....
                    GlobalLog.Instance.WriteToLog(XamlLocalization.Dynamic["ERROR_No_More_Fallback"], LogLevel.Error);
                }
                else
                {

                    // After the failed protocol is removed, the first remaining entry is tried
                    // next.
                    var protocol = _fallbackProtocols[0];
                    GlobalLog.Instance.WriteToLog("Using fallback protocol " + protocol, LogLevel.Debug);

                    //connect with this protocol...
                    if (protocol != VPNProtocol.PPTP || (MessageDlg.Question(XamlLocalization.Dynamic["WARN_PPTP_Fallback"], XamlLocalization.Dynamic["WARN_PPTP_FallbackTitle"] , null)))
                    {
                        // Reached for any protocol other than PPTP, or for PPTP once the user
                        // confirms it. The short delay on a background task lets this handler
                        // finish before Connect starts. Declining PPTP falls through to the
                        // timeout prompt below.
                        Task.Factory.StartNew(() => { Thread.Sleep(200); Connect(protocol, false); });
                        // The return skips the timeout help prompt, since another attempt is under
                        // way.
                        return;
                    }
                }
            }


            // This catches every timeout that fallback did not retry: fallback off, the list
            // empty, PPTP declined, or a timeout outside the connecting state.
            if (state.Reason == DisconnectReason.TimeOut)
            {
                GlobalLog.Instance.WriteToLog(XamlLocalization.Dynamic["UI_RasHelper_TimeoutOtherProtocol"], LogLevel.Error);

                if (MessageDlg.Question(XamlLocalization.Dynamic["UI_RasHelper_TimeoutShowHelp"], XamlLocalization.Dynamic["UI_RasHelper_TimeoutShowHelp_Title"], null))
                {
                    // The browser is opened only when the provider supplies a non-empty support
                    // URL.
                    if ( !string.IsNullOrEmpty(GlobalInfo.ProviderInstance.SupportUrl))
                    {
                        Process.Start(GlobalInfo.ProviderInstance.SupportUrl );
                    }
                }
            }
        }
    }
}
