/*
 * Implements the LoginAPI contract for one provider. Login runs on a background task and reports
 * back on the UI context, while user info and the server list are built locally, and only the
 * public IP lookup goes over HTTP. RefreshIP chains PrepareApiCall, PerformRequest and
 * GetResponseString, and each of them turns a failure into null, so callers only need to test for
 * null. State is shared through base members (Token, IPAddress, VPNServers, UserAccountType) and
 * through the global settings, which Login and Logout write and save. LastUserInfo is set by User
 * and cleared at each login, and it decides whether a 401 in PerformRequest shows a warning.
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
    class BelranixVPNLoginAPI : LoginAPI
    {
        const string API_ENDPOINT = "https://api.vantix.example";
        /// <summary>
        /// Cleared at the start of each login and set by User; while it is null, a 401 from
        /// PerformRequest is only logged and not shown to the user.
        /// </summary>
        public API_UserInfo LastUserInfo = null;
        /// <summary>
        /// Holds the result of the first User call for the lifetime of this object; later logins
        /// never replace it.
        /// </summary>
        public API_UserInfo VeryFirstUserInfo = null;

        public override event FunctionInvoker IPAddressUpdated;
        public override event FunctionInvoker VPNServersUpdated;

        /// <summary>
        /// Stops Login attempts from overlapping. It is set before the background task starts and
        /// cleared first in its continuation, so a second Login in between returns false.
        /// </summary>
        private bool _isConnecting = false;

        public UserType CurrentUserType { get; private set; }

        /// <summary>
        /// Constructing this class replaces the default DNS pair in SettingsData with the two
        /// addresses below.
        /// </summary>
        public BelranixVPNLoginAPI()
        {
            //Default DNS of this API
            SettingsData.DNS_DEFAULT = "203.0.113.2";
            SettingsData.DNS2_DEFAULT = "203.0.113.170";
        }

        /// <summary>
        /// Returns null, leaving IPAddress unchanged, when no adapter is connected, the request
        /// fails or the body cannot be read; otherwise it returns the parsed info.
        /// </summary>
        public override API_IPInfo RefreshIP()
        {
            if (!PrepareApiCall())
                return null;

            WebResponse res = PerformRequest("https://api.vantix.example/ip");

            string json = GetResponseString(res);
            if (json == null)
                return null;


            API_IPInfo ip = JsonConvert.DeserializeObject<API_IPInfo>(json);
            // The event fires only on a change, so repeated calls that return the same address
            // raise nothing.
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
        /// A true result only means an attempt was started; the outcome arrives later through the
        /// dialogs and CallLoginCallback. The continuation runs on the synchronization context that
        /// is current when Login is called, so Login must be called from the UI thread, because
        /// FromCurrentSynchronizationContext throws when there is no current context.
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
                    // The live VPN connection and the old token are dropped first, so an attempt
                    // starts from a clean session; errors here are ignored so they never block the
                    // new login.
                    Client.Common.Helpers.RasHelper.Instance.Disconnect(VPNConnectionDisconnectReason.Normal);
                    Logout();
                }
                catch
                {
                }

                return LoginInternal(user, pass);

            }).ContinueWith(task =>
            {
                // Cleared before the dialogs, so another attempt is accepted as soon as this one
                // has finished.
                _isConnecting = false;
                // Result does not block here because the antecedent task has already finished; if
                // LoginInternal threw, reading Result throws an AggregateException inside this
                // continuation.
                if (task.Result == true)
                {
                    // Only on success are the token, user name and password stored for the later
                    // VPN connection; on failure the token and PrivateData are wiped instead.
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
                // The callback gets the same result in both branches, after the settings have been
                // saved.
                Helpers.GeneralHelpers.CallLoginCallback(task.Result);

            }, TaskScheduler.FromCurrentSynchronizationContext());
            return true;
        }

        /// <summary>
        /// Sets Token to a fixed string and builds the user info through User; hasError is only
        /// ever set to false, so each call returns true.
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
        /// Clears the token in memory and in the saved settings, together with PrivateData, and
        /// saves at once; Login calls it before every attempt.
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
        /// The account type is read from a newly created API_UserInfo, not from a server reply.
        /// </summary>
        public override API_UserInfo User()
        {
            // Create a temporary user model.
            var user = new API_UserInfo();

            int type = Convert.ToInt32(user.Type);
            CurrentUserType = (UserType)type;


            string userType = "";

            // Codes 0 to 2 map to "Free", 3 to "Plus" and 4 to "Premium". Any other code leaves
            // UserAccountType as an empty string, while CurrentUserType still gets the raw cast
            // value. For example, type 3 gives CurrentUserType 3 and the label "Plus".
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

            // Each call replaces LastUserInfo, which turns on the invalid-token warning in
            // PerformRequest.
            LastUserInfo = user;
            if (VeryFirstUserInfo == null)
                VeryFirstUserInfo = user;


            return user;
        }

        /// <summary>
        /// Rebuilds a fixed list of two servers from scratch, notifies listeners, then points the
        /// saved selection into the new list.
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

            // filteredList[0] is the first value the collection yields, and it becomes the default
            // selection when none is saved.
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
                    // Swapping in the matching new object keeps the saved selection equal by
                    // reference to an item in the fresh list; when no Host matches, the old
                    // selection stays as it was.
                    GlobalInfo.Settings.SelectedServer = selectedServerList[0];
                }
            }

        }

        /// <summary>
        /// Returns true after Network rebuilds the list in memory; no network call is made.
        /// </summary>
        public override bool RefreshServerList()
        {
            UserType userType = CurrentUserType;
            Network(userType == UserType.plus || userType == UserType.premium);

            return true;
        }

        /// <summary>
        /// Returns null both for a missing response and for any failure while reading; a readable
        /// body is returned whole as text.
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
            // NetConnectionStatus 2 selects the adapters that Windows reports as connected; when
            // there are none, callers skip the request entirely.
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
            // Clearing DefaultWebProxy affects every WebRequest made later in the process, not
            // just this class.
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
                // Bypasses the cache, so every request reaches the
                // server.
                request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                // A non-empty json string makes the call a POST; RefreshIP passes no json, so its
                // call is a GET.
                request.Method = !string.IsNullOrEmpty(json) ? "POST" : "GET";
                request.ContentType = "application/json";
                request.UserAgent = "VANTIX.APP-" + GlobalInfo.Version;

                if (additionalHeaders != null)
                    foreach (var header in additionalHeaders)
                        request.Headers[header.Key] = header.Value;

                // Timeout is in milliseconds, so a server that does not answer within five seconds
                // lands in the WebException branch and gives a null result.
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
                // Failures become null after logging. An authorization failure (401) warns about
                // the token only once user info exists.
                GlobalLog.Instance.WriteToLog(ex.Message, LogLevel.Error);
                // Only a protocol error carrying HTTP 401 counts as an invalid token; timeouts,
                // name-resolution failures and other status codes are only logged.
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
        /// Only informs the user with localized text; it clears neither Token nor the saved
        /// settings.
        /// </summary>
        void HandleInvalidToken()
        {
            MessageDlg.Warn(XamlLocalization.Dynamic["UI_API_InvalidToken"],
                XamlLocalization.Dynamic["UI_API_InvalidTokenTitle"], null);
        }
    }
}
