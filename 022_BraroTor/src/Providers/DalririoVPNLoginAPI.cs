/*
 * Implements a LoginAPI provider that tracks the machine's public IP, the user's account type and
 * a fixed list of VPN servers. Login runs disconnect, Logout and LoginInternal on a background
 * task, then continues on the caller's synchronization context to save or clear the token in
 * GlobalInfo.Settings, show a dialog and call the login callback. LoginInternal fills user data
 * through User(), which sets CurrentUserType; RefreshServerList later turns that type into the
 * flag it passes to Network. Network rebuilds VPNServers, raises VPNServersUpdated and matches the
 * saved selected server to the new list by host. RefreshIP first checks for a connected adapter,
 * then goes through PerformRequest and GetResponseString, which log or swallow errors and return
 * null instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Windows;
using System.IO;
using System.Net.Cache;
using System.Management;
using System.Security.Cryptography;

using ComLib;

using BraroTor.Localization;
using BraroTor.Common.Providers;
using BraroTor.Helpers;
using BraroTor.Client.Common;
using BraroTor.Client.Common.API;
using BraroTor.Client.Common.Helpers;
using Newtonsoft.Json;
using BraroTor.Client.Controls.WPF;
using System.Threading.Tasks;


namespace BraroTor.Providers
{
    /// <summary>
    /// Login API for the prirolio.me servers.
    /// </summary>
    class DalririoVPNLoginAPI : LoginAPI
    {
        private const string API_ENDPOINT = "https://api.calmedor";

        #region Constructor
        /// <summary>
        /// Guards Login against overlapping attempts: it is set before the background task starts
        /// and cleared only in the continuation, so a second call while one is pending returns
        /// false at once.
        /// </summary>
        bool _isConnecting = false;
        #endregion
        /// <summary>
        /// Each construction of this provider overwrites the DNS defaults held in SettingsData with
        /// the values below.
        /// </summary>
        public DalririoVPNLoginAPI()
        {
           //Can Use above format to to override constant settings. Example:- Add below two lines for DNS change
           SettingsData.DNS_DEFAULT = "203.0.113.2";
           SettingsData.DNS2_DEFAULT = "203.0.113.3";
        }

        #region Properties
        /// <summary>
        /// Last UserInfo
        /// </summary>
        public API_UserInfo LastUserInfo = null;

        /// 
        /// Very first user info
        /// 
        public API_UserInfo VeryFirstUserInfo = null;
        /// <summary>
        /// Written only by User() through the private setter; RefreshServerList reads it to build
        /// the flag passed to Network.
        /// </summary>
        public UserType CurrentUserType { get; private set; }
        #endregion

        #region Events and Event Handlers
        /// <summary>
        /// Fired when the IP is refreshed.
        /// </summary>
        public override event FunctionInvoker IPAddressUpdated;
        /// <summary>
        /// Raised by Network after the server dictionary has been refilled and before the saved
        /// selection is matched against it.
        /// </summary>
        public override event FunctionInvoker VPNServersUpdated;
        #endregion

        #region Public methods
        /// <summary>
        /// Hit the API URL to refresh IP. This API doesnt require a token.
        /// </summary>
        /// <returns></returns>
        public override API_IPInfo RefreshIP()
        {
            // When no adapter reports a connected status, null is returned without sending any
            // request.
            if (PrepareApiCall() == false) return null;

            var res = PerformRequest("https://api.calmedor/ip", null);
            var jsonString = GetResponseString(res);
            if (jsonString == null) return null;

            var info = JsonConvert.DeserializeObject<API_IPInfo>(jsonString);
            // A parsed reply means the endpoint was reached, so IsConnected is set to true here
            // rather than taken from the JSON.
            info.IsConnected = true;

            // IPAddressUpdated fires only on a change: two calls that both return the same address
            // raise it at most once.
            if (IPAddress != info.IP)
            {
                IPAddress = info.IP;
                if (IPAddressUpdated != null) IPAddressUpdated();
            }

            return info;
        }

        /// <summary>
        /// Logs into the API.
        /// </summary>
        public override bool Login(string user, string pass)
        {
            // Returns false while a previous attempt is still running, without starting a new
            // task.
            if (_isConnecting) return false;

            _isConnecting = true;
            // The existing RAS connection is dropped and the session logged out before logging in
            // again; each step swallows its own errors, so a failure there does not stop
            // LoginInternal from running.
            Task.Factory.StartNew<bool>(() =>
            {
                // Disconnect first. There seems to be annoying problem with this one. 
                // If the user account is canceled, the existing VPN connection doesnt drop up 
                // resulting in not having access to the internet.
                try { RasHelper.Instance.Disconnect(); }
                catch { }

                try { this.Logout(); }
                catch { }

                return this.LoginInternal(user, pass);
            })
            .ContinueWith((task) =>
            {
                // The continuation runs on the synchronization context captured when Login was
                // called, so Login must be called from a thread that has one, normally the UI
                // thread; dialogs and settings writes then happen there.
                _isConnecting = false;
                // On success the new token, the username and the password are stored for later
                // use; on failure the token and private data are cleared instead.
                if (task.Result)
                {
                    /// Save the token to file. This will be read by popup app later.
                    GlobalInfo.Settings.Token = this.Token;
                    GlobalInfo.Settings.Username = user;
                    RasHelper.Instance.SaveUserPwd(pass);

                    MessageDlg.Success("Login Saved. Now Click on 'Connect to VPN' to test.", "Login");
                }
                else
                {
                    GlobalInfo.Settings.Token = null;
                    GlobalInfo.Settings.PrivateData = null;
                    MessageDlg.Warn("Login Unsuccessful! Please try with proper username/password", "Login");
                }
                // Settings are saved in both branches, and only then is the login callback told
                // the outcome.
                Settings.SaveSettings();
                GeneralHelpers.CallLoginCallback(task.Result);
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // True only means an attempt was started; the real result arrives through the
            // continuation and the login callback.
            return true;
        }

        /// <summary>
        /// Internal Logic for now.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <returns></returns>
        private bool LoginInternal(string user, string pass)
        {
            bool success;
            // LastUserInfo is cleared first so that a stale value is not kept; the User() call
            // below fills it again.
            LastUserInfo = null;

            this.Token="A sample token";
            this.User();
            success = true;

            return success;
        }

        /// <summary>
        /// Logout from existing session.
        /// </summary>
        public override bool Logout()
        {
            // Clears the token both in memory and in the stored settings along with private data,
            // then saves; it does not touch the RAS connection, which Login drops separately.
            this.Token = null;
            GlobalInfo.Settings.PrivateData = null;
            GlobalInfo.Settings.Token = null;
            Settings.SaveSettings();

            return true;
        }

        public override API_UserInfo User()
        {
            var info = new API_UserInfo();

            // The account type comes from info.Type through Convert.ToInt32 and is cast to
            // UserType; the int is kept for the switch below.
            var UserAccountType_i = Convert.ToInt32(info.Type);
            this.CurrentUserType = (UserType)UserAccountType_i;

            var userType = "";
            // Free, test and free all map to "Free", plus to "Plus", premium to "Premium"; any
            // other value leaves UserAccountType as an empty string.
            switch (UserAccountType_i)
            {
                case (int)UserType.Free:
                case (int)UserType.test:
                case (int)UserType.free:
                    userType = "Free";
                    break;

                case (int)UserType.plus:
                    userType = "Plus";
                    break;

                case (int)UserType.premium:
                    userType = "Premium";
                    break;
            }
            this.UserAccountType = userType;
            this.LastUserInfo = info;

            // Remember the first user data. Effectively a single check for first-time user experience.
            if (this.VeryFirstUserInfo == null) this.VeryFirstUserInfo = info;

            return info;
        }

        /// <param name="premiumUser"></param>
        public void Network(bool premiumUser)
        {
            // The dictionary is cleared and refilled with one entry per country, keyed by the same
            // text as Country, so repeated calls never add duplicates.
            VPNServers.Clear();
            VPNServers["USA"] = new VPNServerInfo() { Host = "us.prirolio.me", Country= "USA" };
            VPNServers["England"] = new VPNServerInfo() { Host = "uk.prirolio.me", Country= "England" };
            VPNServers["Netherlands"] = new VPNServerInfo() { Host = "nl.prirolio.me", Country= "Netherlands" };
            VPNServers["Russia"] = new VPNServerInfo() { Host = "ru.prirolio.me", Country= "Russia"  };
            VPNServers["Ukraine"] = new VPNServerInfo() { Host = "ua.prirolio.me", Country= "Ukraine" };
            VPNServers["Hong Kong"] = new VPNServerInfo() { Host = "hk.prirolio.me", Country= "Hong Kong" };
            VPNServers["Singapore"] = new VPNServerInfo() { Host = "sg.prirolio.me", Country= "Singapore" };
            VPNServers["France"] = new VPNServerInfo() { Host = "fr.prirolio.me", Country= "France" };
            VPNServers["Spain"] = new VPNServerInfo() { Host = "es.prirolio.me", Country= "Spain" };
            VPNServers["Germany"] = new VPNServerInfo() { Host = "de.prirolio.me", Country= "Germany" };

            if (VPNServersUpdated != null)
            {
                VPNServersUpdated();
            }

            // The values are copied into a list so the first entry can be taken as a default and
            // searched by host.
            var serversList = this.VPNServers.Values.ToList();

            // set default selected server
            if (GlobalInfo.Settings.SelectedServer == null)
            {
                if (VPNServers.Count > 0)
                {
                    // With no saved selection, the first server in the list becomes the default.
                    GlobalInfo.Settings.SelectedServer = serversList[0];
                }
            }
            else
            {
                // Set more info.
                var servers = serversList.Where(e => e.Host == GlobalInfo.Settings.SelectedServer.Host).ToList();
                // A saved selection is replaced by the fresh entry with the same host, so its
                // other fields come from the new list; if that host is no longer present, the
                // saved selection stays as it was.
                if (servers != null && servers.Count > 0)
                {
                    GlobalInfo.Settings.SelectedServer = servers[0];
                }
            }
        }


        public override bool RefreshServerList()
        {
            var userAccType = this.CurrentUserType;
            // The flag is true only for plus and premium accounts; Free, test, free and any other
            // type give false.
            this.Network(userAccType == UserType.plus || userAccType == UserType.premium);
            return true;
        }
        #endregion

        #region INTERNAL API Methods

        private static string GetResponseString(WebResponse res)
        {
            // A null response, as PerformRequest returns on any error, gives null.
            if (res == null) return null;

            string responseString = null;
            try
            {
                var responseStream = res.GetResponseStream();
                using (var reader = new StreamReader(responseStream))
                {
                    responseString = reader.ReadToEnd();
                }
                // Read errors are swallowed and give null; if the body was already read and only
                // Close throws, the body is still returned.
                res.Close();
            }
            catch { }

            return responseString;
        }
        
        /// <summary>
        /// Check stuffs before we make the API calls.
        /// </summary>
        /// <returns></returns>
        private static bool PrepareApiCall()
        {
            // Checking for network connection
            var query = new SelectQuery("Win32_NetworkAdapter", "NetConnectionStatus=2");
            using (var searcher = new ManagementObjectSearcher(query))
            {
                // WMI NetConnectionStatus 2 marks a connected adapter; zero matches means no
                // network, so the call is refused.
                if (searcher.Get().Count == 0)
                {
                    return false;
                }
            }
            // Setting the process-wide default proxy to null sends every later WebRequest
            // directly, not only this provider's requests.
            WebRequest.DefaultWebProxy = null;
            return true;
        }

        /// <summary>
        /// Check to see if the token is there. Throw the exception otherwise.
        /// </summary>
        private void CheckToken()
        {
            // Throws with a localized message when no token is set; callers must have logged in
            // first.
            if (this.Token == null) throw new Exception(XamlLocalization.Dynamic["ERROR_Token_Missing"]);
        }

        private static string Sha1(string str)
        {
            var encoder = new UTF8Encoding();
            var buffer = encoder.GetBytes(str);

            using (var sha1 = new SHA1Managed())
            {
                var hashmessage = sha1.ComputeHash(buffer);
                // UTF-8 bytes are hashed with SHA-1 and written as lowercase hex without dashes,
                // so the 20-byte hash gives a 40-character string.
                return BitConverter.ToString(hashmessage).Replace("-", string.Empty).ToLower();
            }
        }

        /// <summary>
        /// Perform http requests necessary for API calls and return the http response.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="additionalHeaders"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        private WebResponse PerformRequest(string url, Dictionary<string, string> additionalHeaders = null, string json = null)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                // A null or empty json argument gives a GET; any other text gives a POST with that
                // text as the body.
                req.Method = string.IsNullOrEmpty(json) ? "GET" : "POST";
                req.ContentType = "application/json";
                req.UserAgent = "CALMEDOR.APP-" + GlobalInfo.Version;

                if (additionalHeaders != null)
                {
                    foreach (var kv in additionalHeaders)
                    {
                        req.Headers[kv.Key] = kv.Value;
                    }
                }

                // Timeout is in milliseconds, so a request that gets no response within five
                // seconds fails and is caught below.
                req.Timeout = 5000;

                if (json != null)
                {
                    // The body is ASCII-encoded, so characters outside ASCII are sent as '?'.
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(json);
                    using (var st = req.GetRequestStream())
                    {
                        st.Write(bytes, 0, bytes.Length);
                    }
                }

                // GetResponse throws WebException for error statuses such as 401, so those reach
                // the catch block below.
                return req.GetResponse();
            }
            catch (WebException ex)
            {
                GlobalLog.Instance.WriteToLog(ex.Message, LogLevel.Error);
                // A 401 brings up the invalid-token warning only when LastUserInfo is set, that is
                // after User() has run; every failure returns null either way.
                if (ex.Status == WebExceptionStatus.ProtocolError && (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (LastUserInfo != null) HandleInvalidToken();
                }
                return null;
            }
            catch (Exception ex)
            {
                GlobalLog.Instance.WriteToLog(ex.Message, LogLevel.Error);
                return null;
            }
        }

        private void HandleInvalidToken()
        {
            // Only shows a localized warning; the token stays as it is.
            MessageDlg.Warn(XamlLocalization.Dynamic["UI_API_InvalidToken"], XamlLocalization.Dynamic["UI_API_InvalidTokenTitle"]);
        }
        #endregion

    }
}
