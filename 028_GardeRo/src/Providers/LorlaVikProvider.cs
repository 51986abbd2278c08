/*
 * Talks to a JSON web API for a VPN client: logging in and out, reading the account, the public IP
 * and the server list, and keeping the session token in saved settings. LorlaVikProvider only
 * supplies fixed identity strings, and LorlaVikPLoginAPI does the work. Each call goes through
 * PerformRequest, which sends a GET or a JSON POST and returns the response, even an error
 * response. GetResponseString then turns that response into text, or null. Most replies wrap their
 * payload in an "ok" or "error" object that is parsed a second time. User, Network and Logout send
 * the token held in Token, which Login sets or the constructor restores from settings, and a 401
 * on any request but login can send the user back to the login page.
 */
using BraroTor.Client.Common;
using BraroTor.Client.Common.API;
using BraroTor.Client.Common.Helpers;
using BraroTor.Common.Providers;
using ComLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.IO;
using GardeRo;
using GardeRo.ViewModel;
using GardeRo.Helpers;
using GardeRo.UI;
using GardeRo.Localization;
using UserType = GardeRo.Helpers.UserType;

namespace GardeRo.Providers
{
    /// <summary>
    /// Supplies fixed provider identity values (display name, window title, app name, support
    /// address and a preset account name and password) as virtual properties a subclass can
    /// override.
    /// </summary>
    public class LorlaVikProvider : IVPNProvider
    {
        public LorlaVikProvider()
        {
        }

        public virtual string ProviderName
        {
            get { return "Valvidex"; }
        }

        public virtual string AppTitle
        {
            get { return "Valvidex VPN Client"; }
        }

        public virtual string AppName
        {
            get { return "Valvidex VPN Client"; }
        }

        public virtual string SupportUrl
        {
            get { return "http://www.vpn-service.example"; }
        }

        public virtual String HardcodedUsername
        {
            get { return "testaccount"; }
        }

        public virtual String HardcodedPassword
        {
            get { return "PASSWORD_PLACEHOLDER"; }
        }
    }

    /// <summary>
    /// Implements LoginAPI over HTTP; one instance keeps the session token, the parsed account type
    /// and the current server list between calls.
    /// </summary>
    internal class LorlaVikPLoginAPI : LoginAPI
    {
        /// <summary>
        /// Mirrors one entry of the /network "list" array, with property names matching the JSON
        /// keys.
        /// </summary>
        class ServerDataJSon
        {
            public string ip { get; set; }
            public string name { get; set; }
            public string plan { get; set; }
            public string countrycode { get; set; }
            public string hostname { get; set; }
            /// <summary>
            /// Localized server names keyed by two-letter language code; Network looks them up with
            /// the lower-cased UI language and prefers them over name.
            /// </summary>
            public Dictionary<string, string> names { get; set; }
        }

        /// <summary>
        /// Shape of the "user" object inside the /user "ok" payload; User copies bw, bw_available,
        /// expires_at, type and username into API_UserInfo and noplan into IsUserNoplan.
        /// </summary>
        public class UserDataJSon
        {
            public string username { get; set; }
            public int bw { get; set; }
            public string expires_at { get; set; }
            public string type { get; set; }
            public int bw_available { get; set; }
            public bool noplan { get; set; }
        }

        // Defines an entry point into the API: the "ApiEndpoint" app setting, else the provider's server.
        internal static String API_ENDPOINT = ConfigurationManager.AppSettings["ApiEndpoint"] ?? "https://api.vpn-service.example/v1";
        /// <summary>
        /// Account name from the login reply; Login writes it to settings only when LoginInternal
        /// succeeds.
        /// </summary>
        private String retrievedUsername;
        public API_UserInfo LastUserInfo;
        /// <summary>
        /// Set by User from its first successful reply and not replaced by later calls.
        /// </summary>
        public API_UserInfo VeryFirstUserInfo;
        /// <summary>
        /// Backing delegates for the two events; RefreshIP raises IPAddressUpdate and Network
        /// raises ServersUpdated, each only when a handler is attached.
        /// </summary>
        private FunctionInvoker IPAddressUpdate;
        private FunctionInvoker ServersUpdated;
        // Events
        public override event FunctionInvoker IPAddressUpdated
        {
            add { IPAddressUpdate += value; }
            remove { IPAddressUpdate -= value; }
        }

        public override event FunctionInvoker VPNServersUpdated
        {
            add { ServersUpdated += value; }
            remove { ServersUpdated -= value; }
        }

        /// <summary>
        /// Takes up the session saved by an earlier run.
        /// </summary>
        public LorlaVikPLoginAPI()
        {
            Token = GlobalInfo.Settings.Token;
        }

        /// <summary>
        /// WinINet function that removes one URL's entry from the Windows internet cache;
        /// LoginInternal calls it for /user once a new token arrives.
        /// </summary>
        [DllImport("WinInet.dll", SetLastError = true)]
        private static extern void DeleteUrlCacheEntry(string url);

        // PUBLIC FUNCTIONS.
        public override API_IPInfo RefreshIP()
        {
            if (!PrepareApiCall())
            {
                return null;
            }

            // Sent without the token header, so the IP lookup works without a session.
            var res = PerformRequest(API_ENDPOINT + "/ip");
            
            // Null means no response came back at all; an HTTP error response still yields its
            // body text.
            var s = GetResponseString(res);
            if (s == null)
            {
                return null;
            }

            // Expects a top-level "ip" field, unlike the other endpoints, whose payload sits
            // inside "ok".
            var pars = JsonConvert.DeserializeObject<Dictionary<string, Object>>(s);

            IPAddress = pars["ip"].ToString();

            if (IPAddressUpdate != null)
            {
                IPAddressUpdate();
            }

            return new API_IPInfo() { IP = IPAddress };
        }

        public UserType CurrentUserType
        {
            get; private set;
        }

        public string LastLoginMessage = "";

        bool _isConnecting = false;
        public bool IsUserNoplan
        {
            get;
            private set;
        }

        /// <summary>
        /// Wraps LoginInternal: drops any open VPN connection first, then persists or clears the
        /// session depending on the result, and saves settings either way.
        /// </summary>
        public override bool Login(String userOrEmail, String pass)
        {
            try
            {
                // A failed disconnect is logged as a warning and does not stop the login.
                RasHelper.Instance.Disconnect(VPNConnectionDisconnectReason.Normal);
            }
            catch (Exception ex)
            {
                vpnlib.GlobalLog.LogMessage("Error disconnecting at login : " + ex.ToString(), LogLevel.Warning, true);
                vpnlib.GlobalLog.LogException(ex, LogLevel.Warning, true);
            }

            try
            {
                bool ret = LoginInternal(userOrEmail, pass);

                    _isConnecting = false;
                    if (ret)
                    {
                        // On success the token, account name and password are stored, so the
                        // constructor can restore the session on the next start.
                        GlobalInfo.Settings.Token = Token;
                        GlobalInfo.Settings.Username = retrievedUsername;
                        RasHelper.Instance.SaveUserPwd(pass);
                    }
                    else
                    {
                        // On failure the stored token and private data are cleared, so a rejected
                        // login leaves no earlier session in settings.
                        GlobalInfo.Settings.Token = null;
                        GlobalInfo.Settings.PrivateData = null;
                    }

                    BraroTor.Client.Common.Settings.SaveSettings();
                    return ret;
                
            }
            catch (Exception)
            {
                // Every exception from LoginInternal or from saving, including its "No internet
                // connection", reaches the caller as this one message.
                throw new Exception("Internet connection failed");
            }
            
        }

        /// <summary>
        /// Returns true only when the reply holds "ok" with both "token" and "username"; an "error"
        /// reply returns false and leaves its message, or "Unknown Login Error", in
        /// LastLoginMessage.
        /// </summary>
        public bool LoginInternal(String userOrEmail, String pass)
        {
            if (!PrepareApiCall())
            {
                throw new Exception("No internet connection");
            }
            LastLoginMessage = "";

            var vals = new Dictionary<string, string>
            {
                {"login", userOrEmail},
                {"password", pass}
            };
            
            // Credentials go as a JSON POST body; handleInvalidToken is false so that a 401 for
            // wrong credentials does not start the forced-logout path.
            var res = PerformRequest(API_ENDPOINT + "/login", null, JsonConvert.SerializeObject(vals), false);
            var s = GetResponseString(res);
            // No response at all is reported as a missing connection rather than as bad
            // credentials.
            if (s==null)
            {
                throw new Exception("No internet connection");
            }

            try
            {
                var pars = JsonConvert.DeserializeObject<Dictionary<string, Object>>(s);
                if (pars.ContainsKey("ok"))
                {
                    // Json.NET leaves nested objects as JSON tokens in the first pass, so the "ok"
                    // value is turned back into text and parsed again as its own dictionary.
                    var innerpars = JsonConvert.DeserializeObject<Dictionary<string, Object>>(pars["ok"].ToString());

                    Object t;
                    if (innerpars.TryGetValue("token", out t))
                    {
                        Token = (string)t;

                        Object u;
                        if (!innerpars.TryGetValue("username", out u))
                            return false;
                        retrievedUsername = (string)u;

                        // Dropping any cached /user reply makes the next User() call fetch the
                        // new account.
                        DeleteUrlCacheEntry(API_ENDPOINT + "/user");
                        return true;
                    }

                }
                else if (pars.ContainsKey("error"))
                {
                    var innerpars = JsonConvert.DeserializeObject<Dictionary<string, Object>>(pars["error"].ToString());
                    if (innerpars.ContainsKey("message"))
                    {
                        LastLoginMessage = innerpars["message"].ToString();
                    }
                    else
                    {
                        LastLoginMessage = "Unknown Login Error";
                    }
                }
            }
            catch (Exception ex)
            {
                vpnlib.GlobalLog.LogMessage("Error loggin in internal: " + ex.ToString(), LogLevel.Error, true);
                vpnlib.GlobalLog.LogException(ex, LogLevel.Error, true);
                // Malformed JSON or an unexpected value type lands here; the user sees a localized
                // invalid-response dialog and the login returns false.
                MessageBox.Show(XamlLocalization.Dynamic["ERROR_Invalid_API_Request"],
                    XamlLocalization.Dynamic["ERROR_Invalid_API_Request_Title"],
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Local session state is cleared and saved whatever the server replies, and the method
        /// always returns true.
        /// </summary>
        public override bool Logout()
        {
            PrepareApiCall();
            var res = PerformRequest(API_ENDPOINT + "/logout",
                new Dictionary<string, string>() { { "X-Authorization", Token } });
            GetResponseString(res);
            Token = null;
            GlobalInfo.Settings.PrivateData = null;
            GlobalInfo.Settings.Token = null;
            GlobalInfo.Settings.Username = null;
            BraroTor.Client.Common.Settings.SaveSettings();

            return true;
        }

        /// <summary>
        /// Reads the account from /user with the token header; returns null when there is no
        /// response or no "ok" then "user" object, leaving CurrentUserType and IsUserNoplan
        /// unchanged in that case.
        /// </summary>
        public override API_UserInfo User()
        {
            PrepareApiCall();

            var user = new API_UserInfo();
            var res = PerformRequest(API_ENDPOINT + "/user",
                new Dictionary<string, string>() { { "X-Authorization", Token } });

            var s = GetResponseString(res);

            if (s == null)
            {
                return null;
            }

            var pars = JsonConvert.DeserializeObject<Dictionary<string, Object>>(s);
            if (!pars.ContainsKey("ok"))
            {
                return null;
            }
            var innerpars = JsonConvert.DeserializeObject<Dictionary<string, Object>>(pars["ok"].ToString());
            if (!innerpars.ContainsKey("user"))
            {
                return null;
            }

            var data = JsonConvert.DeserializeObject<UserDataJSon>(innerpars["user"].ToString());

            user.Bw = data.bw;
            user.BwAvailable = data.bw_available;
            IsUserNoplan = data.noplan;
           
            
            // Only the exact string "premium" gives a premium user; "plus", any other value or a
            // null type all become free.
            switch (data.type)
            {
                case "premium": CurrentUserType = UserType.premium; break;

                default: CurrentUserType = UserType.free; break;
            }

            // A null type becomes an empty string; for example, "premium" gives UserAccountType
            // "PREMIUM".
            UserAccountType = (data.type ?? string.Empty).ToUpper();
            user.ExpiresAt = data.expires_at;
            user.Type = data.type ?? string.Empty;
            user.Username = data.username;

            if (VeryFirstUserInfo == null)
                VeryFirstUserInfo = user;

            return user;
        }

        /// <summary>
        /// Server entry that also carries the plan and IP from the list; the JsonProperty
        /// attributes fix the JSON names of these two properties.
        /// </summary>
        public class VPNServerInfoExtended : VPNServerInfo
        {
            [JsonProperty("Plan")]
            public string Plan { get; set; }

            [JsonProperty("IP")]
            public string IP { get; set; }

        }

        /// <summary>
        /// Loads /network into VPNServers and picks a default server; returns false when there is
        /// no response or the "ok" payload lacks "list".
        /// </summary>
        public bool Network(bool premiumUser)
        {
            PrepareApiCall();

            if (!PrepareApiCall())
            {
                return false;
            }

            var res = PerformRequest(API_ENDPOINT + "/network",
                 new Dictionary<string, string>() { { "X-Authorization", Token } });
            var s = GetResponseString(res);

            if (s == null)
            {
                return false;
            }
                    
            var pars = JsonConvert.DeserializeObject<Dictionary<string, Object>>(s);
            // Without "ok", the existing VPNServers are kept, yet the update event still fires and
            // true is returned.
            if (pars.ContainsKey("ok"))
            {
                var innerpars = JsonConvert.DeserializeObject<Dictionary<string, Object>>(pars["ok"].ToString());
                if (!innerpars.ContainsKey("list"))
                {
                    return false;
                }

                var servers = JsonConvert.DeserializeObject<List<ServerDataJSon>>(innerpars["list"].ToString());
                // The map is cleared only after "list" has parsed, so a reply that throws before
                // this point leaves the old servers in place.
                VPNServers.Clear();
                foreach (var server in servers)
                {
                    // For example, UI language "DE" with names {"de": "Deutschland"} replaces name
                    // with "Deutschland"; a code that is not in names keeps the plain name.
                    var idStr = GlobalInfo.Settings.LanguageCodeTwoLetter.ToLower();
                    if (server.names.ContainsKey(idStr))
                        server.name = server.names[idStr];

                    // Entries are keyed by the shown name, so when two servers share a name only
                    // the later one remains.
                    VPNServers[server.name] = new VPNServerInfoExtended()
                    {
                        Country = server.countrycode,
                        Host = server.hostname,
                        IP = server.ip,
                        Plan = server.plan,
                    };
                }
            }
            if (ServersUpdated != null)
            {
                ServersUpdated();
            }

            var servers2 = VPNServers.Values.ToList();


            // A server is chosen only when none is selected yet, taking the first value of
            // VPNServers; an existing choice is kept even if it is gone from the new list.
            if (BraroTor.Client.Common.GlobalInfo.Settings.SelectedServer == null)
            {
                if (VPNServers.Count > 0)
                {
                    BraroTor.Client.Common.GlobalInfo.Settings.SelectedServer = servers2[0];
                }
            }


            return true;

        }

        /// <summary>
        /// Passes true for plus or premium, as read by the last User call; an exception is logged
        /// and gives false, otherwise the result is true whatever Network returned.
        /// </summary>
        public override bool RefreshServerList()
        {
            try
            {
                var userType = CurrentUserType;

                Network(userType == UserType.plus || userType == UserType.premium);
                return true;
            }
            catch (Exception ex)
            {
                vpnlib.GlobalLog.LogMessage("Error retrieving server list:" + ex.ToString(), LogLevel.Warning, true);
                vpnlib.GlobalLog.LogException(ex, LogLevel.Warning, true);
                return false;
            }
        }

        // HELPER FUNCTIONS.
        static string GetResponseString(WebResponse res)
        {
            // Null input, or any failure while reading, gives null, which callers treat as having
            // no response.
            if (res == null)
            {
                return null;
            }

            string ret = null;

            try
            {
                // Reads the whole body with StreamReader's default UTF-8 decoding, then closes the
                // response.
                using (var stream = res.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    ret = reader.ReadToEnd();
                }

                res.Close();
            }
            catch
            {
            }

            return ret;
        }

        // Web request helper functions.
        static RemoteCertificateValidationCallback sslValidation = null;
        static Action resetSSLValidation = null;

        static bool PrepareApiCall()
        {
            return true;
        }

        void CheckToken()
        {
            if (Token == null)
                throw new Exception(XamlLocalization.Dynamic["ERROR_Token_Missing"]); 
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of str with SHA-1 and returns 40 lower-case hex digits:
        /// BitConverter's "AB-CD" form loses its dashes and becomes "abcd".
        /// </summary>
        static string Sha1(string str)
        {
            var enc = new UTF8Encoding();
            var bytes = enc.GetBytes(str);

            using (var sha1 = new SHA1Managed())
            {
                var hash = sha1.ComputeHash(bytes);
                return BitConverter.ToString(hash).Replace("-", String.Empty).ToLower();
            }
        }

        /// <summary>
        /// Sends one request and returns its response; on an HTTP error it returns the error
        /// response so callers can still read an "error" body, and it returns null when nothing
        /// came back.
        /// </summary>
        WebResponse PerformRequest(String url, 
            Dictionary<string, string> additionalHeaders = null, 
            string json = null,
            bool handleInvalidToken = true)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                // Cached responses are bypassed so every reply comes from the server.
                request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                // A null or empty body gives a GET; any other body makes it a POST.
                request.Method = String.IsNullOrEmpty(json) ? "GET" : "POST";
                request.ContentType = "application/json";
                request.UserAgent = "Valvidex-Win-" + GlobalInfo.Version;
                request.Proxy = null; // Direct connection.
                request.KeepAlive = false;

                if (additionalHeaders != null)
                {
                    foreach (var pair in additionalHeaders)
                    {
                        request.Headers[pair.Key] = pair.Value;
                    }
                }
                // Ten seconds, in milliseconds, allowed for getting the response and for opening
                // the request stream.
                request.Timeout = 10000;

                // Do JSON input.
                if (json != null)
                {
                    var data = Encoding.UTF8.GetBytes(json);

                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
                
                // Return response from selected URL.
                return request.GetResponse();
            }
            catch (WebException webException)
            {
                GlobalLog.Instance.WriteToLog("Web exception requesting: "+url+" : " + webException.Message, LogLevel.Warning);
            

            var resp = webException.Response;
                
                // Only an authorization failure (401) means the token is invalid; any other error
                // status leaves the session as it is.
                if (webException.Status == WebExceptionStatus.ProtocolError && (resp as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized && handleInvalidToken)
                {
                    HandleInvalidToken();
                }

                // Timeouts and connection failures carry no response, so they end in null.
                if (resp != null)
                    return resp;
                return null;
            }
            catch (Exception ex)
            {
                // Other failures, such as a malformed URL, are logged and end in null.
                vpnlib.GlobalLog.LogMessage("Error sending http request : " + ex.ToString(), LogLevel.Warning, true);
                vpnlib.GlobalLog.LogException(ex, LogLevel.Warning, true);
            }
            return null;
        }

        /// <summary>
        /// Runs after a 401: leaves an active VPN connection alone; otherwise it clears the stored
        /// session, runs the logout command on the UI thread and shows the login page.
        /// </summary>
        private void HandleInvalidToken()
        {
            //check the token
            var lastTK = "xxx";
            // Only the last three token characters go into the log, with "xxx" when there is no
            // token.
            if (!String.IsNullOrEmpty(Token))
                lastTK = Token.Substring(Token.Length - 3, 3);

            if (BraroTor.Client.Common.Helpers.RasHelper.Instance.CurrentState == ConnectionState.Connected)
            {
                BraroTor.Client.Common.GlobalLog.Instance.WriteToLog("User token invalid, but user is still connected. Skipping force logout... Token: " + lastTK, LogLevel.Warning);
                return;
            }
                

            BraroTor.Client.Common.GlobalLog.Instance.WriteToLog("User token invalid, logging out... Token:  " + lastTK, LogLevel.Warning);

            // The logout command runs only while settings still hold a token, and the token is
            // cleared just before it, so a later 401 skips it.
            if (!String.IsNullOrEmpty(GlobalInfo.Settings.Token))
            {
                GlobalInfo.Settings.Username = null;
                GlobalInfo.Settings.Token = null;
                Global.MainWindow.Dispatcher.Invoke(new Action(() => UserInfoBarViewModel.Instance.LogoutCommand.Execute(null)));
            }

            // Wait blocks this thread until the page switch has finished.
            PageManager.Instance.ChangePage(PageManager.Page.Login).Wait();

        }
    }
}
