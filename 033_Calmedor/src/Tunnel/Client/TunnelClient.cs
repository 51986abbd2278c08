/*
 * Sends JSON POST requests to a remote HTTPS API to fetch info, relay lists and connection details
 * for a tunnel. Each public call goes through CallApi, which builds the body from the client's
 * identity or access token, picks a port, and passes the body to PostRequest. PostRequest stores
 * the last HTTP status in a shared field, and CallApi reads that field afterwards to return the
 * result or choose an exception. ValidateServerCertificate runs during each TLS handshake and
 * records whether the certificate pin matched and whether the chain was validated. SetHost and
 * SetEndpointAddress are read by every request, so they need values before the first call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Configuration;
using Calmedor.Common;
using Newtonsoft.Json;

namespace Tunnel.Client
{
    class TunnelClient
    {
        /// <summary>
        /// JSON shape of the server endpoint nested inside ConnectionInfo.
        /// </summary>
        public class Endpoint
        {
            private string ip;

            private ushort port;

            private string zone;

            [JsonProperty("IP")]
            public string Ip { get => ip;
                set { ip = value; } }

            [JsonProperty("Port")]
            public ushort Port { get => port; set { port = value; } }

            [JsonProperty("Zone")]
            public string Zone { get => zone;
                set { zone = value; } }
        }

        /// <summary>
        /// Deserialized from the connect response; DoConnect copies StaleAccessToken and
        /// SessionToken from it into the client.
        /// </summary>
        public class ConnectionInfo
        {
            private string publicKey;

            private Endpoint endpoint;

            private string presharedKey;

            private ulong persistentKeepalive;

            private string[] allowedIps;

            private string[] dns;

            private string[] gateway;

            private bool staleAccessToken;

            private string sessionToken;

            [JsonProperty("publicKey")]
            public string PublicKey { get => publicKey;
                set { publicKey = value; } }

            [JsonProperty("endpoint")]
            public TunnelClient.Endpoint Endpoint { get => endpoint;
                set { endpoint = value; } }

            [JsonProperty("presharedKey")]
            public string PresharedKey { get => presharedKey;
                set { presharedKey = value; } }

            [JsonProperty("persistentKeepalive")]
            public ulong PersistentKeepalive { get => persistentKeepalive;
                set { persistentKeepalive = value; } }

            [JsonProperty("allowedIps")]
            public string[] AllowedIps { get => allowedIps;
                set { allowedIps = value; } }

            [JsonProperty("DNS")]
            public string[] Dns { get => dns;
                set { dns = value; } }

            [JsonProperty("gateway")]
            public string[] Gateway { get => gateway;
                set { gateway = value; } }

            [JsonProperty("staleAccessToken")]
            public bool StaleAccessToken { get => staleAccessToken;
                set { staleAccessToken = value; } }

            [JsonProperty("sessionToken")]
            public string SessionToken { get => sessionToken;
                set { sessionToken = value; } }
        }

        private readonly string apiBase;

        /// <summary>
        /// Pin strings from configuration, compared with certificate.CalculatePin() in
        /// ValidateServerCertificate.
        /// </summary>
        private readonly string[] pins;

        /// <summary>
        /// Candidate ports, tried in array order while port is still 0.
        /// </summary>
        private readonly ushort[] ports;

        private readonly int timeout;

        private readonly string clientId;

        /// <summary>
        /// Set only by DoConnect and sent by GetRelays, so GetRelays carries a real token only
        /// after a connect.
        /// </summary>
        private string sessionToken;

        private string userName;

        private string hostName;

        private string host;

        private string endpointAddress;

        /// <summary>
        /// First dot-separated label of host, sent as a field in every request body.
        /// </summary>
        private string hostPrefix;

        /// <summary>
        /// Null when the last request ended without any HTTP response, such as a timeout or a
        /// rejected certificate.
        /// </summary>
        private Nullable<HttpStatusCode> lastStatusCode;

        private string accessToken;

        private bool needsRefresh;

        /// <summary>
        /// Stays 0 until a probe in CallApi gets an HTTP status on some port.
        /// </summary>
        private ushort port;

        private bool pinMatched;

        private bool chainValid;

        private static string LookupString(int id) => StringTable.ResourceStrings.GetString(id);

        public string GetAccessToken() => accessToken;

        public void SetAccessToken(string value)
        {
            accessToken = value;
        }

        public void SetUserName(string value)
        {
            userName = value;
        }

        public void SetHostName(string value)
        {
            hostName = value;
        }

        public void SetHost(string value)
        {
            host = value;
            // For "a.b.c" this gives "a"; a host without dots is used whole.
            hostPrefix = value.Split('.')[0];
        }

        public void SetEndpointAddress(string value)
        {
            endpointAddress = value;
        }

        public bool GetNeedsRefresh() => needsRefresh;

        private void SetNeedsRefresh(bool value)
        {
            needsRefresh = value;
        }

        public ushort GetPort() => port;

        private void SetPort(ushort value)
        {
            port = value;
        }

        public bool GetPinMatched() => pinMatched;

        private void SetPinMatched(bool value)
        {
            pinMatched = value;
        }

        public bool GetChainValid() => chainValid;

        private void SetChainValid(bool value)
        {
            chainValid = value;
        }

        public string GetInfo() => CallApi<string>(LookupString(22046));

        public string GetRelays() => CallApi<string>(LookupString(22074), new Dictionary<string, string> {
				{
					LookupString(22100),
					sessionToken
				}} );

        /// <summary>
        /// The returned info also updates needsRefresh and the session token used by GetRelays.
        /// </summary>
        public ConnectionInfo DoConnect(string publicKey)
        {
            ConnectionInfo info = CallApi<ConnectionInfo>(LookupString(22128), new Dictionary<string, string> {
				{
					LookupString(22148),
					publicKey
				}} );
            SetNeedsRefresh(info.StaleAccessToken);
            sessionToken = info.SessionToken;
            return info;
        }

        /// <summary>
        /// Returns the parsed result only for HTTP 200; every other outcome throws.
        /// </summary>
        private T CallApi<T>(string path, Dictionary<string, string> parameters = null)
        {
            Dictionary<string, string> body = new Dictionary<string, string> {
				{
					LookupString(22170),
					hostPrefix
				},
				{
					LookupString(22182),
					clientId
				}} ;
            // With an access token, the user and host names are left out of the body.
            if (GetAccessToken() != null)
            {
                body.Add(LookupString(22198), GetAccessToken());
            }
            else
            {
                body.Add(LookupString(22224), userName);
                body.Add(LookupString(22244), hostName);
            }
            // Extra parameters cannot replace the base fields: a key already present is skipped.
            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> pair in parameters)
                {
                    if (!body.ContainsKey(pair.Key))
                    {
                        body.Add(pair.Key, pair.Value);
                    }
                }
            }
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            T result = default;
            // Once a port is known, a failure on it is reported without trying the other ports.
            if (GetPort() != 0)
            {
                result = PostRequest<T>(path, GetPort(), bytes, true);
            }
            else
            {
                // With ports {432, 443}, 432 is tried first. If it gives no HTTP response,
                // lastStatusCode is null and 443 is tried. Any status, even 404, fixes the port.
                // If neither answers, port stays 0 and the next call probes again.
                foreach (ushort candidatePort in ports)
                {
                    result = PostRequest<T>(path, candidatePort, bytes, true);
                    Nullable<HttpStatusCode> nullable = lastStatusCode;
                    if (nullable.HasValue)
                    {
                        SetPort(candidatePort);
                        break;
                    }
                }

            }
            {
                Nullable<HttpStatusCode> nullable = lastStatusCode;
                if (nullable.GetValueOrDefault() == HttpStatusCode.OK & nullable.HasValue)
                {
                    return result;
                }
                // A received status other than 200 is mapped to a typed exception.
                Nullable<HttpStatusCode> nullable2 = lastStatusCode;
                if (nullable2.HasValue)
                {
                    switch (nullable2.GetValueOrDefault())
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedException();
                        case HttpStatusCode.Gone:
                            throw new GoneException();
                        default:
                            throw new Exception(string.Format(LookupString(22318), (int)lastStatusCode.Value));
                    }
                }
                // No HTTP status at all: a false pin flag from the latest certificate check yields
                // PinMismatchException, otherwise a generic failure.
                if (!GetPinMatched())
                {
                    throw new PinMismatchException();
                }
                throw new Exception(LookupString(22264));
            }
        }

        public class UnauthorizedException : Exception
        {
        }

        public class GoneException : Exception
        {
        }

        public class PinMismatchException : Exception
        {
        }

        /// <summary>
        /// Returns default for non-200 responses and web errors. Callers tell these cases apart
        /// only through lastStatusCode.
        /// </summary>
        private T PostRequest<T>(string path, ushort requestPort, byte[] body, bool parseJson = true)
        {
            // Port 443 takes the short form of apiBase, also while probing.
            string apiPath = (requestPort == 443) ? apiBase.Split('.')[0] : apiBase;
            string responseText;
            try
            {
                // An empty endpointAddress falls back to host. An address with no ':' is used as
                // is, and one containing ':' is wrapped between two table strings.
                string address = (endpointAddress.Length == 0) ? host : ((endpointAddress.IndexOf(':') == -1) ? endpointAddress : (LookupString(13942) + endpointAddress + LookupString(13948)));
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(string.Format(LookupString(22420), address, requestPort, apiPath, path));
                // The Host header keeps the host name even when the connection goes to
                // endpointAddress.
                httpWebRequest.Host = host;
                httpWebRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                httpWebRequest.ServerCertificateValidationCallback = ValidateServerCertificate;
                httpWebRequest.Timeout = timeout;
                httpWebRequest.KeepAlive = false;
                // Built from a configured name, this assembly's file version and the OS version,
                // joined by a table string.
                httpWebRequest.UserAgent = Configuration.GlobalConfig.Get(LookupString(22468)) + LookupString(14966) + FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion + LookupString(14966) + Environment.OSVersion.Version;
                httpWebRequest.Method = LookupString(22512);
                httpWebRequest.ContentType = LookupString(22524);
                httpWebRequest.ContentLength = body.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    responseText = streamReader.ReadToEnd();
                }
                // HttpWebRequest throws WebException for error statuses, so only non-error codes
                // reach this point. The check below turns any code other than 200 into default.
                lastStatusCode = httpWebResponse.StatusCode;
                Nullable<HttpStatusCode> nullable = lastStatusCode;
                HttpStatusCode httpStatusCode = HttpStatusCode.OK;

                if (!(nullable.GetValueOrDefault() == httpStatusCode & nullable.HasValue))
                {
                    return default;
                }
            }
            catch (WebException ex)
            {
                // The response is null when no HTTP reply arrived, which leaves lastStatusCode
                // null and lets CallApi move on to the next port.
                lastStatusCode = (ex.Response as HttpWebResponse)?.StatusCode;
                return default;
            }
            // When parseJson is false the raw response is converted to T instead of parsed as JSON.
            return parseJson ? JsonConvert.DeserializeObject<T>(responseText) : (T)Convert.ChangeType(responseText, typeof(T));
        }

        /// <summary>
        /// Timeout is in milliseconds and applies to each attempt, so probing both ports can take
        /// about twice as long.
        /// </summary>
        public TunnelClient()
        {
            apiBase = LookupString(22560);
            pins = Configuration.GlobalConfig.Get<String[]>(LookupString(22576));
            ports = new ushort[]
            {
                432,
                443
            };
            timeout = 5000;
            clientId = Configuration.GlobalConfig.Get(LookupString(22602));
        }

        /// <summary>
        /// Decides whether a certificate is accepted and sets pinMatched and chainValid. Without
        /// policy errors, the pin alone decides. If the only error is a chain error, the chain is
        /// rebuilt against a configured CA, and the CA must appear in it. Any other error is
        /// rejected.
        /// </summary>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Cleared first, so the flag reflects only this handshake.
            SetChainValid(false);
            bool result;
            if (errors == SslPolicyErrors.None)
            {
                bool flag = pins.Contains(certificate.CalculatePin());
                SetPinMatched(flag);
                result = flag;
            }
            else
            {
                // errors is a flags value: a name mismatch combined with chain errors fails this
                // equality test and is rejected.
                if (errors != SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    SetPinMatched(false);
                    result = false;
                }
                else
                {
                    // The rebuild skips revocation checks and tolerates an unknown root, so
                    // acceptance rests on the configured CA being present in the built chain.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                    chain.ChainPolicy.VerificationTime = DateTime.Now;
                    X509Certificate2 caCertificate = new X509Certificate2(Configuration.GlobalConfig.Get(LookupString(22638), Configuration.From.Default));
                    chain.ChainPolicy.ExtraStore.Add(caCertificate);
                    if (!chain.Build(new X509Certificate2(certificate)))
                    {
                        SetPinMatched(false);
                        result = false;
                    }
                    else
                    {
                        // True when no element of the built chain has the configured CA's
                        // thumbprint, meaning the chain ended somewhere else.
                        bool flag = chain.ChainElements.Cast<X509ChainElement>().All((ce) => ce.Certificate.Thumbprint != caCertificate.Thumbprint);
                        if (flag)
                        {
                            SetPinMatched(false);
                            result = false;
                        }
                        else
                        {
                            SetChainValid(true);
                            // After a valid chain, the pin is required only when the configured
                            // setting equals a specific table string; otherwise the certificate is
                            // accepted without checking the pin.
                            bool flag2 = !Configuration.GlobalConfig.Get(LookupString(22670)).Equals(LookupString(22722)) || pins.Contains(certificate.CalculatePin());
                            result = flag2;
                            SetPinMatched(flag2);
                        }
                    }
                }
            }
            return result;
        }
    }
}
