/*
 * Implements the "hydra" VPN protocol. CreateConnectionAttemptAsync builds a HydraConfiguration
 * from the options and wraps it together with the adapters to use. ConnectAsync later unwraps it,
 * launches a MelraDor host, configures it, hooks its socket events into the firewall through
 * HydraFirewallRuleProducer, waits until the host reports Connected, and then overrides the socket
 * factory with one bound to the host. The returned connection owns the host and, when closed,
 * disposes the rule producer and the socket factory registration together. Any failure after
 * launch stops and disposes the host and the producer before the exception leaves.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Interop;
using Foundation.Common.Networking;
using Foundation.Common.Threading;
using Foundation.ExtProc.Hydra;
using Foundation.Networking;
using Foundation.Networking.Sockets;
using Foundation.Sdk.Features;
using Foundation.Vpn.Identity;
using Foundation.Vpn.Networking;
using NLog;

namespace Foundation.Vpn.Hydra
{
    internal sealed class HydraProtocol : IVpnProtocol
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returned by Name.
        /// </summary>
        public const string ProtocolName = "hydra";

        private readonly IAuthorizationStringBuilderFactory _authorizationStringBuilderFactory;
        private readonly IHydraConfigurationFactory _configurationFactory;
        private readonly IHydraConsumeFirewallRules _firewallRules;
        private readonly ISupportedNetworkDevicesProvider _supportedNetworkDevicesProvider;
        private readonly IHydraLauncher _hydraLauncher;
        private readonly ISocketFactoryRegistrar _socketFactoryRegistrar;
        private readonly IFeatureManager _featureManager;
        private readonly INetworkInterfaceCatalog _networkInterfaceCatalog;

        public HydraProtocol(
            [NotNull] IHydraConfigurationFactory configurationFactory,
            [NotNull] IAuthorizationStringBuilderFactory authorizationStringBuilderFactory,
            [NotNull] ISupportedNetworkDevicesProvider supportedNetworkDevicesProvider,
            [NotNull] IHydraLauncher hydraLauncher,
            [NotNull] IHydraConsumeFirewallRules firewallRules,
            [NotNull] ISocketFactoryRegistrar socketFactoryRegistrar,
            [NotNull] IFeatureManager featureManager,
            [NotNull] INetworkInterfaceCatalog networkInterfaceCatalog)
        {
            Check.NotNull(configurationFactory, nameof(configurationFactory));
            Check.NotNull(authorizationStringBuilderFactory, nameof(authorizationStringBuilderFactory));
            Check.NotNull(supportedNetworkDevicesProvider, nameof(supportedNetworkDevicesProvider));
            Check.NotNull(hydraLauncher, nameof(hydraLauncher));
            Check.NotNull(firewallRules, nameof(firewallRules));
            Check.NotNull(socketFactoryRegistrar, nameof(socketFactoryRegistrar));
            Check.NotNull(featureManager, nameof(featureManager));
            Check.NotNull(networkInterfaceCatalog, nameof(networkInterfaceCatalog));

            _configurationFactory = configurationFactory;
            _authorizationStringBuilderFactory = authorizationStringBuilderFactory;
            _supportedNetworkDevicesProvider = supportedNetworkDevicesProvider;
            _hydraLauncher = hydraLauncher;
            _firewallRules = firewallRules;
            _socketFactoryRegistrar = socketFactoryRegistrar;
            _featureManager = featureManager;
            _networkInterfaceCatalog = networkInterfaceCatalog;
        }

        /// <inheritdoc />
        public string Name => ProtocolName;

        private static HydraConfiguration ExtractHydraConfiguration(IVpnConnectionAttemptInfo connectionAttemptInfo)
        {
            // The cast throws InvalidCastException for attempt info that was not created by this
            // protocol's CreateConnectionAttemptAsync.
            return ((HydraConnectionAttemptInfo) connectionAttemptInfo).HydraConfiguration;
        }

        /// <inheritdoc />
        public async Task<IVpnConnectionAttemptInfo> CreateConnectionAttemptAsync(
            VpnOptions options, 
            ConnectionReportProperties reportProperties, 
            IEnumerable<NetworkAdapter> adaptersToUse)
        {
            Check.NotNull(options, nameof(options));
            Check.NotNull(reportProperties, nameof(reportProperties));
            Check.NotNull(adaptersToUse, nameof(adaptersToUse));

            var properties = new VpnConnectionProperties { ReportProperties = reportProperties };
            // Configuration creation runs with CancellationToken.None, so this step cannot be
            // cancelled.
            var configuration = await CreateConfiguration(options, properties, CancellationToken.None)
                .ConfigureAwait(false);

            // The adapters are copied into an immutable array, so later changes to the caller's
            // sequence do not affect the attempt.
            return new HydraConnectionAttemptInfo(configuration, options, properties, adaptersToUse.ToImmutableArray());
        }

        /// <inheritdoc />
        public Task<IReadOnlyCollection<NetworkAdapter>> GetSupportedNetworkAdaptersAsync()
        {
            try
            {
                // Adapters are kept only when their service name appears in the supported device
                // list; see SupportedNetworkAdapterFilter.
                var hydraNetworkDevices = NetworkAdapterManager.EnumerateNetworkAdapters(SupportedNetworkAdapterFilter).ToImmutableArray();
                return Task.FromResult<IReadOnlyCollection<NetworkAdapter>>(hydraNetworkDevices);
            }
            catch (NetworkAdapterException e)
            {
                Logger.Warn(e, "Failed to EnumerateNetworkAdapters");
                // Failures of this exception type yield an empty collection instead of an error;
                // other exceptions are thrown directly to the caller, because the method is not
                // async.
                return Task.FromResult<IReadOnlyCollection<NetworkAdapter>>(new NetworkAdapter[]{});
            }
        }

        /// <inheritdoc />
        public async Task<IVpnConnection> ConnectAsync(IVpnConnectionAttemptInfo connectionAttemptInfo, IVpnConnectionLogConsumer connectionLogConsumer, CancellationToken cancellationToken)
        {
            Check.NotNull(connectionAttemptInfo, nameof(connectionAttemptInfo));
            Check.NotNull(connectionLogConsumer, nameof(connectionLogConsumer));

            // Only the adapters chosen for this attempt are passed to the enabling call.
            NetworkAdapterManager.EnsureNetworkAdaptersEnabled(adapter => connectionAttemptInfo.NetworkAdapters.Contains(adapter));

            var configuration = ExtractHydraConfiguration(connectionAttemptInfo);
            configuration.Validate();
            // Cancellation is checked once before the host process is launched; after launch, a
            // cancellation goes through the cleanup below.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var host = await MelraDor.Connect(
                    _hydraLauncher,
                    configuration.RpcTimeout).ConfigureAwait(false);

                // Declared outside the inner try so that the catch can dispose the producer when
                // it was created before the failure, and skip it when it was not.
                HydraFirewallRuleProducer firewallRuleProducer = null;

                try
                {
                    var networkDevice = InitializeHost(host, connectionAttemptInfo.Options, configuration);
                    // The producer is created before ConnectHostAsync starts the host, so sockets
                    // the host opens while connecting already get firewall permits.
                    firewallRuleProducer = new HydraFirewallRuleProducer(host, networkDevice, _firewallRules);

                    await ConnectHostAsync(host, cancellationToken).ConfigureAwait(false);

                    HydraConnectionLogHelper.FillConnectionLog(host, connectionLogConsumer);
                    cancellationToken.ThrowIfCancellationRequested();

                    // The override is registered only after the connection is up and the log is
                    // filled; it is undone through the connection's dispose callback.
                    var registration = _socketFactoryRegistrar.RegisterSocketFactoryOverride(new HydraSocketFactory(host));

                    return new HydraConnection(host, networkDevice, connectionLogConsumer, () =>
                    {
                        Disposable.Create(firewallRuleProducer, registration).Dispose();
                    });
                }
                catch
                {
                    // Make sure, we borrow one/the last update we could get from VPN driver before destructing VPN connection
                    HydraConnectionLogHelper.FillConnectionLog(host, connectionLogConsumer);

                    // Teardown runs in this order: stop the host, release the producer's firewall
                    // permits, then dispose the host.
                    await host.Stop().ConfigureAwait(false);

                    firewallRuleProducer?.Dispose();
                    host.Dispose();

                    throw;
                }
            }
            catch (ExtProcException e)
            {
                // Host-side exception types are rethrown as VpnException with the same message and
                // the original exception as the inner one.
                throw new VpnException(e.Message, e);
            }
            catch (HydraException e)
            {
                throw new VpnException(e.Message, e);
            }
        }

        private static async Task ConnectHostAsync(MelraDor host, CancellationToken cancellationToken)
        {
            // This source is cancelled once the method fails, so the two event waits below stop;
            // the linked source also ends them when the caller cancels.
            var startCompletedCancellation = new CancellationTokenSource();
            var startedOrCanceledToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, startCompletedCancellation.Token);
            try
            {
                var token = startedOrCanceledToken.Token;
                // Both waits are set up before host.Start, so a state change or error raised
                // during Start is not missed.
                var stateChangedTask = TaskServices.WaitForEventAsync<ValueEventArgs<OperationalState>>(
                    h => host.StateChanged += h,
                    h => host.StateChanged -= h,
                    args => args.Value == OperationalState.Connected,
                    token);

                var connectErrorOccurredTask = TaskServices.WaitForEventAsync<ValueEventArgs<OperationalError>>(
                    handler => host.ErrorOccurred += handler,
                    handler => host.ErrorOccurred -= handler,
                    token);

                token.ThrowIfCancellationRequested();

                host.Start();

                token.ThrowIfCancellationRequested();

                // Whichever outcome comes first decides the result: the Connected state, a
                // reported error, or completion of the host's Exhausted task.
                var startReadyTask = await Task.WhenAny(stateChangedTask, connectErrorOccurredTask, host.Exhausted).ConfigureAwait(false);
                if (startReadyTask == connectErrorOccurredTask)
                {
                    var errorArguments = await connectErrorOccurredTask.ConfigureAwait(false);
                    // The error becomes a VpnException whose message is the error's numeric value;
                    // for example, an error whose value is 7 gives the message "7".
                    throw new VpnException(((int)errorArguments.Value).ToString(CultureInfo.InvariantCulture));
                }

                if (startReadyTask == host.Exhausted)
                {
                    throw new VpnException("VPN host has exited prematurely.");
                }
                // Awaiting the finished wait rethrows its exception if it ended faulted or
                // cancelled instead of by reaching Connected.
                await startReadyTask.ConfigureAwait(false);

                // The task completed normally, but another user flow might have canceled it. In this case, we want to treat it as cancellation.
                // We are using the composite token here, so that we are getting aware of the possible user flow cancellation by the exception, too.
                startedOrCanceledToken.Token.ThrowIfCancellationRequested();
            }
            catch
            {
                // Cancel the pending task here, so that the resources can be released in time.
                startCompletedCancellation.Cancel();
                throw;
            }
            finally
            {
                // The linked source is disposed before the source it links to.
                startedOrCanceledToken.Dispose();
                startCompletedCancellation.Dispose();
            }
        }

        private NetworkDeviceInfo InitializeHost(MelraDor host, VpnOptions options, HydraConfiguration configuration)
        {
            // Tell the VPN host where to store a configuration (service) journal to recover from a service
            // crash. The location is choosen by this library and can't be changed by the consumer.
            host.AssignIsolatedStoragePath(_hydraLauncher.GetIsolatedStoragePath());

            // The trace form is built only when tracing is on; the host receives the
            // ToString(false) form.
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"Assigning configuration string: {configuration.ToString(true)}");
            }

            host.AssignConfiguration(configuration.ToString(false));

            // The leak-prevention policy is sent only when the feature flag is on; otherwise
            // options.EnableIPLeakPrevention is ignored.
            if (_featureManager.IsFeatureEnabled(HydraFeature.HydraPreventIPLeak))
            {
                host.EnableIPLeakPreventionPolicy(options.EnableIPLeakPrevention);
            }

            host.EnableAuditOutstandingSockets(true);
            host.EnableAuditTraffic(true);
            host.AssignInterfaceConfiguration(options.LocalAddress, options.RemoteAddress, options.NetworkMask);
            host.AssignDnsAddress(options.DnsAddress);
            host.EnableDhcp(options.EnableDhcp);

            // Read before InitNetworkDevice runs, so it reflects tunnel connections that existed
            // before this device was set up; the exception is raised only after initialization has
            // finished, and ConnectAsync's catch then stops and disposes the host.
            bool hasTunnelConnections = _networkInterfaceCatalog.HasActiveTunnelConnections();
            
            var networkDevice = host.InitNetworkDevice(NetworkDevice.TunTap, _supportedNetworkDevicesProvider.SupportedNetworkDevices.ToArray());
            if (hasTunnelConnections)
            {
                // This internal network adapter status indicates problematic network adapter driver. This may cause driver to get unresponsive or even leave bluescreen.
                throw new VpnAdapterException(NetworkAdapterStatus.MissingNetworkInterfacesDetected);
            }

            return networkDevice;
        }

        private bool SupportedNetworkAdapterFilter(NetworkAdapter adapter)
        {
            // Matching compares the adapter's service name with the entries of the provider's
            // list.
            return _supportedNetworkDevicesProvider.SupportedNetworkDevices.Contains(adapter.ServiceName);
        }

        private async Task<HydraConfiguration> CreateConfiguration(
            VpnOptions options,
            VpnConnectionProperties properties,
            CancellationToken cancellationToken)
        {
            var config = await _configurationFactory.Create(options.VirtualLocation, cancellationToken).ConfigureAwait(false);
            // An authorization string given in the options is used as is; one is built only when
            // it is null.
            var authorizationString = options.AuthorizationString ?? BuildAuthorizationString(options, properties);

            config.AuthorizationString = authorizationString;

            // Bypass domains are applied only when the option is enabled and a list is present; an
            // enabled flag with a null list leaves the configuration without them.
            if (options.EnableBypassDomains && options.BypassDomains != null)
            {
                config.SetBypassDomains(options.BypassDomains);
            }

            return config;
        }

        private string BuildAuthorizationString(VpnOptions options, VpnConnectionProperties properties)
        {
            // The hydra configuration needs to contain the information about protocol and server as this is needed for some
            // VPN access URLs that require metadata about the current connection.
            using (var builder = _authorizationStringBuilderFactory.Create(options, properties))
            {
                builder.Protocol(Foundation.Vpn.Identity.Protocol.Hydra);
                // The endpoint is address 0 with port 443 and the domain is empty; the using block
                // disposes the builder after Build returns.
                builder.ServerEndPoint(new System.Net.IPEndPoint(0, 443));
                builder.ServerDomain(string.Empty);

                return builder.Build();
            }
        }
    }
}
