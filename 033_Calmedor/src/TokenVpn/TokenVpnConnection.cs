using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Calmedor.Common;
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using ClientConfiguration;
using ConfigErrors;
using ConnectionModel;
using AdapterData;
using Routing;
using StartErrors;
using Tunnel.Client;
using VpnConnections;

namespace TokenVpn
{
    /// <summary>
    /// A WireGuard tunnel: a key pair from wg.exe, the peer from the token API (TunnelClient), and
    /// the tunnel run as a service by wireguard.exe. Both programs are Windows programs, in the
    /// folder GlobalConfig names WireGuardPath.
    /// </summary>
    internal class TokenVpnConnection : VpnConnectionBase
    {
        private string wireGuardPath;
        private string tunnelName;

        internal TokenVpnConnection(ConnectionInfo connection)
            : base(LoggerFactory.Get("TokenVpnConnection"), connection)
        {
        }

        public override VpnProtocol Protocol => VpnProtocol.Wireguard;

        internal void Connect(ConnectionSettings settings)
        {
            SetState(ConnectionState.Connecting);
            wireGuardPath = Configuration.GlobalConfig.Get("WireGuardPath");
            tunnelName = Configuration.GlobalConfig.Get(Configuration.VpnPaths.CfgVpnServiceName);
            if (wireGuardPath == null || tunnelName == null)
            {
                throw new ConfigException("WireGuard is not configured");
            }

            string privateKey = RunTool("wg.exe", "genkey", null);
            string publicKey = RunTool("wg.exe", "pubkey", privateKey);

            var client = new TunnelClient();
            if (settings.AccessToken != null)
            {
                client.SetAccessToken(settings.AccessToken);
            }
            else
            {
                client.SetUserName(settings.Credential.UserName);
                client.SetHostName(Environment.MachineName);
            }
            client.SetHost(settings.Hostname);
            client.SetEndpointAddress(settings.Endpoint ?? string.Empty);

            TunnelClient.ConnectionInfo peer;
            try
            {
                peer = client.DoConnect(publicKey);
            }
            catch (TunnelClient.UnauthorizedException)
            {
                RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected) { DisconnectReason = DisconnectReason.AuthFailed });
                return;
            }
            catch (TunnelClient.PinMismatchException)
            {
                RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected) { DisconnectReason = DisconnectReason.InvalidServerCertificate });
                return;
            }

            string configPath = Path.Combine(Path.GetTempPath(), tunnelName + ".conf");
            File.WriteAllText(configPath, BuildConfiguration(privateKey, peer, settings));
            try
            {
                RunTool("wireguard.exe", "/installtunnelservice \"" + configPath + "\"", null);
            }
            finally
            {
                IOHelper.SafeDelete(configPath);
            }

            // wireguard.exe names the tunnel's adapter after the configuration file.
            var adapter = new NetworkAdapter(tunnelName);
            Connection.NetworkAdapters.RefreshAdapters(adapter);
            adapter.AreDnsAddressesValid(settings.DnsServers, RouteFlags.IPv4);
            RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Connected) { AccessToken = client.GetAccessToken() });
        }

        /// <summary>
        /// The wg-quick configuration of the tunnel: this side's key and addresses, the peer from
        /// the token API; the DNS servers given with the settings win over the API's.
        /// </summary>
        internal static string BuildConfiguration(string privateKey, TunnelClient.ConnectionInfo peer, ConnectionSettings settings)
        {
            var dns = settings.DnsServers != null && settings.DnsServers.Length != 0
                ? settings.DnsServers.Select(a => a.ToString()).ToArray()
                : peer.Dns ?? new string[0];
            string host = peer.Endpoint.Ip.IndexOf(':') >= 0 ? "[" + peer.Endpoint.Ip + "]" : peer.Endpoint.Ip;
            var builder = new StringBuilder();
            builder.AppendLine("[Interface]");
            builder.AppendLine("PrivateKey = " + privateKey);
            builder.AppendLine("Address = " + string.Join(", ", peer.Gateway ?? new string[0]));
            if (dns.Length != 0)
                builder.AppendLine("DNS = " + string.Join(", ", dns));
            builder.AppendLine();
            builder.AppendLine("[Peer]");
            builder.AppendLine("PublicKey = " + peer.PublicKey);
            if (!string.IsNullOrEmpty(peer.PresharedKey))
                builder.AppendLine("PresharedKey = " + peer.PresharedKey);
            builder.AppendLine("AllowedIPs = " + string.Join(", ", peer.AllowedIps ?? new string[0]));
            builder.AppendLine("Endpoint = " + host + ":" + peer.Endpoint.Port);
            if (peer.PersistentKeepalive != 0)
                builder.AppendLine("PersistentKeepalive = " + peer.PersistentKeepalive);
            return builder.ToString();
        }

        /// <summary>
        /// Removes the tunnel service; false also tells the connection that the tunnel goes down.
        /// </summary>
        public override void SetActive(bool active)
        {
            if (GetState() == ConnectionState.Disconnected)
            {
                return;
            }
            if (!active)
            {
                RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnecting));
            }
            SafeRunner.Catch(() => RunTool("wireguard.exe", "/uninstalltunnelservice " + tunnelName, null));
            RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected) { DisconnectReason = DisconnectReason.User });
        }

        /// <summary>
        /// Runs one of the WireGuard programs, with input on its standard input when given, and
        /// returns what it printed.
        /// </summary>
        private string RunTool(string file, string arguments, string input)
        {
            string path = Path.Combine(wireGuardPath, file);
            var startInfo = new ProcessStartInfo(path, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            try
            {
                using (var process = Process.Start(startInfo))
                {
                    if (input != null)
                        process.StandardInput.WriteLine(input);
                    process.StandardInput.Close();
                    var errorTask = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd().Trim();
                    string error = errorTask.GetAwaiter().GetResult().Trim();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        throw new Exception(string.Format("{0} exited with {1}: {2}", file, process.ExitCode, error));
                    return output;
                }
            }
            catch (Exception ex)
            {
                throw new VpnStartException(ex.Message, ex, new Calmedor.ComLib.CommandLineParams { FileName = path, Args = arguments, WorkingDirectory = wireGuardPath });
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                SafeRunner.Catch(() => SetActive(false));
            }
        }
    }
}
