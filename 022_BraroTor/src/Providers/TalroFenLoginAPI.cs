/*
 * Implements LoginAPI for this provider with a login on a background task, user info and servers
 * built in memory, and an HTTP lookup of the public IP. RefreshIP calls PrepareApiCall, then
 * PerformRequest, then GetResponseString, and each step reports failure as null, which ends the
 * chain early. Login and Logout write Token into both the base class and the global settings and
 * save them right away. The result of User feeds CurrentUserType, UserAccountType and
 * LastUserInfo, and LastUserInfo in turn decides whether PerformRequest warns the user about a
 * rejected token.
 */
#define REALTEST

using ComLib;

using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using BraroTor.Client.Common;
using BraroTor.Client.Common.Helpers;
using BraroTor.Client.Controls.WPF;
using BraroTor.Client.Common.API;
using BraroTor.Helpers;
using System.Threading.Tasks;
using BraroTor.Localization;

namespace BraroTor.Providers
{
    class TalroFenLoginAPI : LoginAPI
    {
        const string API_ENDPOINT = "http://lumora.example";
        /// <summary>
        /// Reset to null when a login begins and filled by User; PerformRequest shows its
        /// invalid-token warning only while this is set.
        /// </summary>
        public API_UserInfo LastUserInfo = null;
        /// <summary>
        /// Captures the first User result and keeps it for as long as this instance lives.
        /// </summary>
        public API_UserInfo VeryFirstUserInfo = null;

        public override event FunctionInvoker IPAddressUpdated;
        public override event FunctionInvoker VPNServersUpdated;

        /// <summary>
        /// Makes a second Login return false while one is in flight; the flag is raised before the
        /// task starts and lowered at the top of its continuation.
        /// </summary>
        private bool _isConnecting = false;

        public UserType CurrentUserType { get; private set; }

        /// <summary>
        /// Each construction overwrites the default primary and secondary DNS in SettingsData with
        /// the pair below.
        /// </summary>
        public TalroFenLoginAPI()
        {
            //Default DNS of this API
            SettingsData.DNS_DEFAULT = "203.0.113.2";
            SettingsData.DNS2_DEFAULT = "203.0.113.170";
        }

        /// <summary>
        /// Gives null when no adapter is connected, when the request fails or when the body cannot
        /// be read, and in those cases IPAddress keeps its old value.
        /// </summary>
        public override API_IPInfo RefreshIP()
        {
            if (!PrepareApiCall())
                return null;

            WebResponse res = PerformRequest("http://lumora.example/remoteipmirror.php");

            string json = GetResponseString(res);
            if (json == null)
                return null;


            API_IPInfo ip = JsonConvert.DeserializeObject<API_IPInfo>(json);
            // Every reply that parses is marked as connected, whatever the server sent.
            ip.IsConnected = true;
            // IPAddressUpdated is raised only when the address differs from the stored one; the
            // same address seen twice raises it at most once.
            if (this.IPAddress != ip.IP)
            {
                this.IPAddress = ip.IP;
                if (IPAddressUpdated != null)
                {
                    IPAddressUpdated();
                }
            }
            return ip;
        }

        /// <summary>
        /// Returning true means the attempt was queued, not that it succeeded. The continuation is
        /// bound to the synchronization context current at this call, so callers must be on the UI
        /// thread, because FromCurrentSynchronizationContext throws without a context.
        /// </summary>
        public override bool Login(string user, string pass)
        {

            if (_isConnecting)
                return false;

            _isConnecting = true;

            Task.Factory.StartNew<bool>(() =>
            {
                try
                {
                    // Disconnecting and logging out first means a failed attempt leaves no earlier
                    // session behind; exceptions are swallowed so the login still proceeds.
                    Client.Common.Helpers.RasHelper.Instance.Disconnect(VPNConnectionDisconnectReason.Normal);
                    Logout();
                }
                catch
                {
                }

                return LoginInternal(user, pass);

            }).ContinueWith(task =>
            {
                // Lowered before the dialogs run, so a new attempt is allowed once this one
                // completes.
                _isConnecting = false;
                // The antecedent has finished, so Result returns at once; if LoginInternal threw,
                // Result rethrows it here wrapped in an AggregateException.
                if (task.Result == true)
                {
                    // On success the token, user name and password are kept for the VPN dial; on
                    // failure only the token and PrivateData are cleared.
                    GlobalInfo.Settings.Token = this.Token;
                    GlobalInfo.Settings.Username = user;

                    RasHelper.Instance.SaveUserPwd(pass);

                    MessageDlg.Success("Login Saved. Now Click on 'Connect to VPN' to test.", "Login", null);
                }
                else
                {
                    GlobalInfo.Settings.Token = null;
                    GlobalInfo.Settings.PrivateData = null;
                    MessageDlg.Warn("Login Unsuccessful! Please try with proper username/password", "Login", null);
                }

                //Save Settings if success or failure
                Settings.SaveSettings();
                // Runs after settings are saved and receives the same boolean in both branches.
                Helpers.GeneralHelpers.CallLoginCallback(task.Result);

            }, TaskScheduler.FromCurrentSynchronizationContext());
            return true;
        }

        /// <summary>
        /// Assigns a fixed Token string and calls User; hasError is never true, so the method
        /// reports success every time.
        /// </summary>
        private bool LoginInternal(string user, string pass)
        {

            bool hasError;
            LastUserInfo = null;

            Token = "A sample token";

            User();

            hasError = false;
            return !hasError;
        }

        /// <summary>
        /// Wipes the token from memory and from the settings, along with PrivateData, then saves;
        /// Login runs this before each attempt.
        /// </summary>
        public override bool Logout()
        {
            Token = null;
            GlobalInfo.Settings.PrivateData = null;
            GlobalInfo.Settings.Token = null;
            Settings.SaveSettings();
            return true;
        }

        /// <summary>
        /// Builds the account from a new API_UserInfo instead of a server response, so its Type
        /// drives the result.
        /// </summary>
        public override API_UserInfo User()
        {
            // Create a temporary user model.
            var user = new API_UserInfo();

            int type = Convert.ToInt32(user.Type);
            CurrentUserType = (UserType)type;


            string userType = "";

            // 0, 1 and 2 all read as "Free", 3 as "Plus" and 4 as "Premium"; other codes give an
            // empty label, while CurrentUserType still takes the cast. For example, type 4 sets
            // CurrentUserType to 4 and UserAccountType to "Premium".
            switch (type)
            {
                case 0:
                case 1:
                case 2:
                    userType = "Free";
                    break;
                case 3:
                    userType = "Plus";
                    break;
                case 4:
                    userType = "Premium";
                    break;
            }

            base.UserAccountType = userType;

            // Replacing LastUserInfo here is what makes a later 401 show the invalid-token
            // warning.
            LastUserInfo = user;
            if (VeryFirstUserInfo == null)
                VeryFirstUserInfo = user;


            return user;
        }

        /// <summary>
        /// Clears VPNServers, adds two fixed entries, raises VPNServersUpdated and then re-syncs
        /// the saved selection with the new objects.
        /// </summary>
        public void Network(bool premiumUser)
        {
            VPNServers.Clear();
            VPNServers["Sweden"] = new VPNServerInfo { Host = "se.pptp.corvanet.example", Country = "Sweden" };
            VPNServers["PPTP1"] = new VPNServerInfo { Host = "pptp1.corvanet.example", Country = "PPTP1" };


            if (VPNServersUpdated != null)
            {
                VPNServersUpdated();
            }

            // The first value this list yields becomes the selection when none is saved yet.
            List<VPNServerInfo> filteredList = VPNServers.Values.ToList();

            //If selected server is null, select first item.
            if (GlobalInfo.Settings.SelectedServer == null)
            {
                if (VPNServers.Count > 0)
                {
                    GlobalInfo.Settings.SelectedServer = filteredList[0];
                }
            }
            else
            {
                //Find the selected server by comparing Host name. If found, assign it so View is in-sync.
                List<VPNServerInfo> selectedServerList = filteredList.Where(x => x.Host == GlobalInfo.Settings.SelectedServer.Host).ToList();
                //Reset selected item to same item after sync.
                if (selectedServerList != null && selectedServerList.Count > 0)
                {
                    // Storing the new matching object keeps the selection reference-equal to a
                    // list item; if no Host matches, the previous selection is left untouched.
                    GlobalInfo.Settings.SelectedServer = selectedServerList[0];
                }
            }

        }

        /// <summary>
        /// Returns true once Network has rebuilt the list; no request is sent.
        /// </summary>
        public override bool RefreshServerList()
        {
            UserType userType = CurrentUserType;
            Network(userType == UserType.plus || userType == UserType.premium);

            return true;
        }

        /// <summary>
        /// A null response and any error while reading both give null; otherwise the full body text
        /// is returned.
        /// </summary>
        private static string GetResponseString(WebResponse res)
        {
            if (res == null)
                return null;

            string json = null;
            try
            {
                using (var stream = res.GetResponseStream())
                using (var sr = new StreamReader(stream))
                {
                    json = sr.ReadToEnd();
                }
                res.Close();
            }
            catch { }

            return json;
        }

        private static bool PrepareApiCall()
        {
            // The WMI query keeps adapters whose NetConnectionStatus is 2, meaning connected; an
            // empty result makes callers skip the request.
            var s = new SelectQuery("Win32_NetworkAdapter", "NetConnectionStatus=2");
            using (var mgmtSearch = new ManagementObjectSearcher(s))
            {
                if (mgmtSearch.Get().Count == 0)
                {
                    // Cannot see any connected network adapters. No need to perform any actions.
                    return false;
                }
            }

            // Disable proxies on all requests. This is a workaround to suppress a Windows 8.1 exception when it 
            // attempts to locate a proxy (that does not exist). It will hang for 30+ seconds if this is not done.
            System.Net.WebRequest.DefaultWebProxy = null;
            // DefaultWebProxy is process-wide, so clearing it also affects requests made elsewhere
            // in the application.
            return true;
        }

        private void CheckToken()
        {
            if (Token == null)
                throw new Exception(XamlLocalization.Dynamic["ERROR_Token_Missing"]);
        }

        private static string Sha1(string str)
        {
            var enc = new UTF8Encoding();
            var encBytes = enc.GetBytes(str);

            using (var generator = new SHA1Managed())
            {
                var hash = generator.ComputeHash(encBytes);
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
            }
        }

        /// <summary>
        /// Performs a REST API call and returns the response.
        /// </summary>
        private WebResponse PerformRequest(string url, Dictionary<string, string> additionalHeaders = null, string json = null)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                // Cached responses are not used, so every request reaches the server.
                request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                // The verb is POST only for a non-empty json string; RefreshIP sends none and so
                // issues a GET.
                request.Method = !string.IsNullOrEmpty(json) ? "POST" : "GET";
                request.ContentType = "application/json";
                request.UserAgent = "VANTIX.APP-" + GlobalInfo.Version;

                if (additionalHeaders != null)
                    foreach (var header in additionalHeaders)
                        request.Headers[header.Key] = header.Value;

                // Five thousand milliseconds; a slower server causes a WebException and a null
                // return.
                request.Timeout = 5000;

                if (json != null)
                {
                    // Write data
                    var postBytes = Encoding.ASCII.GetBytes(json);

                    using (var requestStream = request.GetRequestStream())
                        requestStream.Write(postBytes, 0, postBytes.Length);
                }

                var response = request.GetResponse();
                return response;
            }
            catch (WebException ex)
            {
                // Every failure is logged and returned as null. An authorization failure (401)
                // shows the invalid-token warning only once user info has been loaded.
                GlobalLog.Instance.WriteToLog(ex.Message, LogLevel.Error);
                // Only HTTP 401 inside a protocol error is treated as a rejected token; other
                // statuses, timeouts and connection failures are just logged.
                if (ex.Status == WebExceptionStatus.ProtocolError && (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (LastUserInfo != null)
                        HandleInvalidToken();
                }

                return null;
            }
            catch (Exception ex)
            {
                GlobalLog.Instance.WriteToLog(ex.Message, LogLevel.Error);
                return null;
            }
        }
        /// <summary>
        /// Displays a localized warning and changes no state; Token and settings stay as they were.
        /// </summary>
        void HandleInvalidToken()
        {
            MessageDlg.Warn(XamlLocalization.Dynamic["UI_API_InvalidToken"],
                XamlLocalization.Dynamic["UI_API_InvalidTokenTitle"], null);
        }
    }
}
