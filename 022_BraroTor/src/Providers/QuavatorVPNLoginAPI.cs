/*
 * Implements the login and server API for a VPN client. Login runs the teardown and LoginInternal
 * on a background task, then stores or clears the token in global settings on the UI thread and
 * reports the result through the login callback. User maps the account type to a display tier and
 * records the first and latest user info. RefreshServerList rebuilds the fixed server table and
 * keeps the saved selection pointing at an entry in it. RefreshIP goes through PrepareApiCall,
 * PerformRequest and GetResponseString to fetch and parse the public IP as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ComLib;
using BraroTor.Client.Common;
using BraroTor.Client.Common.API;
using BraroTor.Client.Common.Helpers;
using BraroTor.Client.Controls.WPF;
using BraroTor.Helpers;
using BraroTor.Localization;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Management;
using System.Security.Cryptography;

namespace BraroTor.Providers {
    class QuavatorVPNLoginAPI : LoginAPI {
        private const string API_ENDPOINT = "http://vpn-api.example";

        /// <summary>
        /// Cleared at the start of LoginInternal and set by User. PerformRequest shows the
        /// invalid-token dialog on a 401 only while this is non-null.
        /// </summary>
        public API_UserInfo LastUserInfo = null;
        /// <summary>
        /// Set only by the first call to User. Neither Logout nor a later login resets it.
        /// </summary>
        public API_UserInfo VeryFirstUserInfo = null;

        /// <summary>
        /// Set in Login before the task starts and cleared in its continuation, so a second Login
        /// while one is running returns false and starts nothing.
        /// </summary>
        bool _isConnecting = false;
        public UserType CurrentUserType { get; private set; }

        public QuavatorVPNLoginAPI() {
        }

        public override event FunctionInvoker IPAddressUpdated;
        public override event FunctionInvoker VPNServersUpdated;

        /// <summary>
        /// Returns null when no adapter is connected, the request fails or the body can't be read.
        /// Otherwise it marks the info connected, copies its IP into IPAddress and raises
        /// IPAddressUpdated.
        /// </summary>
        public override API_IPInfo RefreshIP() {
            if (!PrepareApiCall()) { return null; }

            WebResponse res = PerformRequest(API_ENDPOINT + "/remoteipmirror.php");
            string ipInfoStr = GetResponseString(res);
            if (ipInfoStr == null) { return null; }
            API_IPInfo ipInfo = JsonConvert.DeserializeObject<API_IPInfo>(ipInfoStr);
            ipInfo.IsConnected = true;
            IPAddress = ipInfo.IP;
            if (IPAddressUpdated != null) { IPAddressUpdated(); }
            return ipInfo;
        }

        /// <summary>
        /// Returning true only means the attempt was started. The real outcome reaches callers
        /// through GeneralHelpers.CallLoginCallback.
        /// </summary>
        public override bool Login(string user, string pass) {
            if (_isConnecting) { return false; }
            _isConnecting = true;
            Task.Factory.StartNew(() => {
                // Errors from disconnecting and logging out are swallowed so that a failed
                // teardown does not stop the new login.
                try { RasHelper.Instance.Disconnect(); }
                catch { }
                try { Logout(); } catch { }
                return LoginInternal(user, pass);
            }).ContinueWith(task => {
                _isConnecting = false;
                // task.Result is the bool that LoginInternal returned.
                if (task.Result) {
                    GlobalInfo.Settings.Token = Token;
                    GlobalInfo.Settings.Username = user;
                    BraroTor.Client.Common.Helpers.RasHelper.Instance.SaveUserPwd(pass);
                }
                else {
                    GlobalInfo.Settings.Token = null;
                    GlobalInfo.Settings.PrivateData = null;
                    MessageDlg.Warn("Login Unsuccessful! Please try with proper username/password", "Login");

                }
                // Settings are saved on both paths, so a failed login also persists the cleared
                // token and PrivateData.
                Settings.SaveSettings();
                GeneralHelpers.CallLoginCallback(task.Result);
            }, TaskScheduler.FromCurrentSynchronizationContext()
            );
            return true;
        }

        /// <summary>
        /// Clears LastUserInfo, sets Token to a fixed string and calls User to refresh
        /// CurrentUserType and the tier text. It then reports success.
        /// </summary>
        private bool LoginInternal(string user, string pass) {
            bool result;
            LastUserInfo = null;

            Token = "A sample token";

            User();
            result = true;

            return result;
        }

        /// <summary>
        /// Clears the token both in memory and in the saved settings, along with PrivateData, and
        /// writes the settings out.
        /// </summary>
        public override bool Logout() {
            Token = null;
            GlobalInfo.Settings.PrivateData = null;
            GlobalInfo.Settings.Token = null;
            Settings.SaveSettings();
            return true;
        }

        /// <summary>
        /// The numeric Type becomes CurrentUserType. Free, newviewer and viewer all map to "Free",
        /// plus to "Plus" and premium to "Premium". Any other value leaves UserAccountType as the
        /// empty string.
        /// </summary>
        public override API_UserInfo User() {
            API_UserInfo userInfo = new API_UserInfo();
            int myType = Convert.ToInt32(userInfo.Type);
            CurrentUserType = (UserType)myType;

            string accountType = "";
            switch (myType) {

                case (int)UserType.free:
                    accountType = "Free";
                    break;
                case (int)UserType.newviewer:
                    accountType = "Free";
                    break;
                case (int)UserType.viewer:
                    accountType = "Free";
                    break;

                case (int)UserType.plus:
                    accountType = "Plus";
                    break;

                case (int)UserType.premium:
                    accountType = "Premium";
                    break;
            }
            UserAccountType = accountType;

            LastUserInfo = userInfo;
            if (VeryFirstUserInfo == null) { VeryFirstUserInfo = userInfo; }

            return userInfo;
        }

        /// <summary>
        /// Clears and refills the table with five entries keyed by display name. VPNServersUpdated
        /// is raised before the saved selection is reconciled.
        /// </summary>
        public void Network(bool premiumUser) {
            VPNServers.Clear();
            // Hard code server list
            VPNServers["Quavator DE"] = new VPNServerInfo { Host = "de.vpn-nodes.example", Country = "Quavator DE" };
            VPNServers["Quavator FR"] = new VPNServerInfo { Host = "fr.vpn-nodes.example", Country = "Quavator FR" };
            VPNServers["Quavator LU"] = new VPNServerInfo { Host = "lu.vpn-nodes.example", Country = "Quavator LU" };
            VPNServers["Quavator NL"] = new VPNServerInfo { Host = "nl.vpn-nodes.example", Country = "Quavator NL" };
            VPNServers["Quavator USA"] = new VPNServerInfo { Host = "ua.vpn-nodes.example", Country = "Quavator USA" };

            if (VPNServersUpdated != null) { VPNServersUpdated(); }
            List<VPNServerInfo> vpnList = VPNServers.Values.ToList();
            // With nothing selected yet, the first value the dictionary yields becomes the
            // selection.
            if (GlobalInfo.Settings.SelectedServer == null) {
                if (VPNServers.Count > 0) {
                    GlobalInfo.Settings.SelectedServer = vpnList[0];
                }
            }
            else {
                // Matching is by Host, so the saved selection is swapped for the fresh instance
                // from the rebuilt table. If no host matches, the old selection is kept as it is.
                var selectedServer = vpnList.Where(e => e.Host == GlobalInfo.Settings.SelectedServer.Host).ToList();
                if (selectedServer != null && selectedServer.Count > 0) {
                    GlobalInfo.Settings.SelectedServer = selectedServer[0];
                }
            }
        }
        public override bool RefreshServerList() {
            UserType userType = CurrentUserType;
            // Passes true only for plus or premium users.
            Network(userType == UserType.plus || userType == UserType.premium);
            return true;
        }

        /// <summary>
        /// Reads the whole body and closes the response. Returns null for a null response or for
        /// any error while reading.
        /// </summary>
        private static string GetResponseString(WebResponse res) {
            if (res == null) { return null; }
            string des = null;
            try {
                using (Stream resStream = res.GetResponseStream()) {
                    using (StreamReader sr = new StreamReader(resStream)) {
                        des = sr.ReadToEnd();
                    }
                }
                res.Close();
            }
            catch {
            }

            return des;
        }

        /// <summary>
        /// Returns false unless at least one adapter reports NetConnectionStatus 2, which means
        /// connected.
        /// </summary>
        private static bool PrepareApiCall() {
            SelectQuery sq = new SelectQuery("Win32_NetworkAdapter", "NetConnectionStatus=2");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(sq)) {
                if (searcher.Get().Count == 0) {
                    return false;
                }
            }

            // Disable system proxy
            WebRequest.DefaultWebProxy = null;

            return true;
        }

        /// <summary>
        /// Throws a localized error when no token is held.
        /// </summary>
        private void CheckToken() {
            if (Token == null) { throw new Exception(XamlLocalization.Dynamic["ERROR_Token_Missing"]); }
        }

        /// <summary>
        /// Produces the SHA-1 of the UTF-8 bytes as 40 lowercase hex characters, with the dashes
        /// from BitConverter removed.
        /// </summary>
        private static string Sha1(string str) {
            UTF8Encoding enc = new UTF8Encoding();
            byte[] bytes = enc.GetBytes(str);
            using (SHA1Managed sha1 = new SHA1Managed()) {
                byte[] hash = sha1.ComputeHash(bytes);
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
            }
        }

        /// <summary>
        /// Sends GET when json is null or empty and POST otherwise, with the body encoded as ASCII.
        /// The request bypasses caches and times out after 5000 ms. Any failure is logged and
        /// yields null instead of an exception.
        /// </summary>
        private WebResponse PerformRequest(string url, Dictionary<string, string> additionalHeaders = null, string json = null) {
            try {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                req.Method = string.IsNullOrEmpty(json) ? "GET" : "POST";
                req.ContentType = "application/json";
                req.UserAgent = "VPNCLIENT.APP-" + GlobalInfo.Version;

                if (additionalHeaders != null) {
                    foreach (var kvp in additionalHeaders) {
                        // Extra headers are applied after the fixed settings and replace any
                        // header that has the same name.
                        req.Headers[kvp.Key] = kvp.Value;
                    }
                }
                req.Timeout = 5000;
                if (json != null) {
                    byte[] bytes = Encoding.ASCII.GetBytes(json);
                    using (Stream reqStream = req.GetRequestStream()) {
                        reqStream.Write(bytes, 0, bytes.Length);
                    }
                }

                WebResponse res = req.GetResponse();
                return res;
            }
            catch (WebException we) {
                GlobalLog.Instance.WriteToLog(we.Message, LogLevel.Error);
                // Only an HTTP 401 is treated as a rejected token. Other protocol errors are just
                // logged.
                if (we.Status == WebExceptionStatus.ProtocolError && (we.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized) {
                    if (LastUserInfo != null) HandleInvalidToken();
                }
                return null;
            }
            catch (Exception e) {
                GlobalLog.Instance.WriteToLog(e.Message, LogLevel.Error);
                return null;
            }
        }

        /// <summary>
        /// Only warns the user; the token itself is left in place.
        /// </summary>
        private void HandleInvalidToken() {
            MessageDlg.Warn(XamlLocalization.Dynamic["UI_API_InvalidToken"], XamlLocalization.Dynamic["UI_API_InvalidTokenTitle"]);
        }

    }
}
