using System;
using System.IO;
using System.Linq;
using AppDataPaths;
using Calmedor.Common;
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using CommandLine;
using ConfigErrors;
using ConnectionModel;
using AdapterData;
using Routing;
using ServiceErrors;
using SoftEtherSetup;
using StartErrors;
using VpnConnections;
using VpnCliWrapper;

namespace VpnConnectionHandling
{
    /// <summary>
    /// A SoftEther tunnel, set up and driven through the SoftEther client's command line
    /// (VpnCliClient): a virtual adapter and an account for the server, then the account's
    /// connection. The client program is the one SoftEtherVpnUpdater installs into the
    /// program's Resources folder; it and its Windows service run on Windows only.
    /// </summary>
    internal class VpnConnectionHandler : VpnConnectionBase
    {
        private readonly object syncRoot = new object();
        private VpnCliClient cli;
        private string accountName;

        internal VpnConnectionHandler(ConnectionInfo connection)
            : base(LoggerFactory.Get("VpnConnectionHandler"), connection)
        {
        }

        public override VpnProtocol Protocol => VpnProtocol.SoftEtherVpn;

        internal void Connect(SoftEtherSetup.VpnSettings settings)
        {
            SetState(ConnectionState.Connecting);
            string clientFile = Configuration.GlobalConfig.Get("SoftEtherClientFile");
            string clientArgs = Configuration.GlobalConfig.Get("SoftEtherClientArgs");
            string serviceName = Configuration.GlobalConfig.Get("SoftEtherServiceName");
            accountName = Configuration.GlobalConfig.Get(Configuration.VpnPaths.CfgVpnServiceName);
            if (clientFile == null || clientArgs == null || serviceName == null || accountName == null)
            {
                throw new ConfigException("The SoftEther client is not configured");
            }
            if (!ServiceControllerExtensions.IsServiceInstalled(serviceName))
            {
                throw new ServiceException("The SoftEther client service is not installed: " + serviceName);
            }

            string clientPath = Path.Combine(PathHelper.GetBasePath(), clientFile);
            lock (syncRoot)
            {
                cli = new VpnCliClient(clientPath, clientArgs);
                cli.Exited += OnClientExited;
                try
                {
                    cli.StartProcess(null);
                }
                catch (Exception ex)
                {
                    throw new VpnStartException(ex.Message, ex, new CommandLineParams { FileName = clientPath, Args = clientArgs, WorkingDirectory = PathHelper.GetBasePath() });
                }

                SoftEtherVpnConfiguration configuration = settings.SoftEtherConfiguration ?? new SoftEtherVpnConfiguration();
                cli.PasswordSet(configuration.ManagementPassword);
                cli.NicCreate(accountName);
                cli.NicEnable(accountName);
                cli.AccountCreate(accountName, settings.ServerAddress, settings.Credentials.UserName, accountName);
                cli.AccountPasswordSet(accountName, settings.Credentials.Password);
                cli.AccountDetailSet(accountName, configuration.MaxConnection, configuration.AdditionalConnectionInterval, configuration.HalfConnection, configuration.DisableUdpAcceleration, false);
                cli.AccountStatusHide(accountName);
                cli.AccountConnect(accountName);
                if (!cli.IsConnected())
                {
                    throw new VpnConnectException2("The SoftEther client dropped the connection", null, new CommandLineParams { FileName = clientPath, Args = clientArgs, WorkingDirectory = PathHelper.GetBasePath() });
                }
            }

            // The client names the Windows adapter of its virtual adapter after the adapter.
            var adapter = new NetworkAdapter(Logging.LoggingHelper.GetAllNetworkInterfaces().First(i => i.Name.IndexOf(accountName, StringComparison.OrdinalIgnoreCase) >= 0).Id);
            Connection.NetworkAdapters.RefreshAdapters(adapter);
            adapter.AreDnsAddressesValid(settings.DnsAddresses, RouteFlags.IPv4);
            adapter.AreDnsAddressesValid(settings.DnsAddressesV6, RouteFlags.IPv6);
            RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Connected));
        }

        /// <summary>
        /// Disconnects the account and closes the client; false also tells the connection that the
        /// tunnel goes down.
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
            lock (syncRoot)
            {
                if (cli != null)
                {
                    cli.Exited -= OnClientExited;
                    SafeRunner.Catch(() => cli.AccountDisconnect(accountName));
                    SafeRunner.Catch(() => cli.Disconnect());
                    cli.Dispose();
                    cli = null;
                }
            }
            RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected) { DisconnectReason = DisconnectReason.User });
        }

        private void OnClientExited(object sender, EventArgs e)
        {
            GetLogger().Warn("The SoftEther client exited");
            RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected) { DisconnectReason = DisconnectReason.Generic });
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
