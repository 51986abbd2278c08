/*
 * Registers IPsec (IKEv2) VPN support with the composition container and implements the protocol
 * that dials it through the RAS phone book. CreateConnectionAttemptAsync builds and loads an
 * IpsecConnectionConfiguration. ConnectAsync then starts the required Windows services, replaces
 * the one phone book entry named after the product's primary canonical name, refuses to continue
 * while another tunnel is active, dials, and finds the resulting active connection by its handle.
 * Both a successful attempt and a failed one inside the try block write one entry to the
 * connection log and complete the log consumer. The owned entry is hung up and removed when an
 * attempt fails and again when the returned connection is disposed.
 */
using Foundation.Annotations;
using Foundation.Composition;
using Foundation.Firewall.Modules;
using Foundation.Networking;
using Foundation.Sdk;
using Foundation.Vpn.Identity;
using Foundation.Vpn.Ipsec.Ras;
using Foundation.Vpn.Ipsec.Ras.Internal;
using NLog;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Foundation.Common.Networking;

namespace Foundation.Vpn.Ipsec
{
    /// <summary>
    /// Wires the IPsec protocol, its server catalog, the RAS factory and the IPsec firewall module
    /// into the container.
    /// </summary>
    public sealed class IpsecModule : ICompositionModule
    {
        public void Register(ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            // Appended rather than registered alone, so it joins the other IVpnProtocol and
            // IFirewallModule implementations instead of replacing them.
            registrar.AppendToSingletonCollection<IVpnProtocol, IpsecProtocol>();
            // A singleton, so the catalog's per-location cache of shuffled domains and rotation
            // positions survives between connection attempts.
            registrar.RegisterSingleton<IpsecServerCatalog>();

            registrar.RegisterSingleton<IRasFactory, RasFactory>();

            registrar.AppendToSingletonCollection<IFirewallModule, IpsecFirewallModule>();
        }
    }

    /// <summary>
    /// Exposes methods needed for connecting to an Ipsec server
    /// </summary>
    internal sealed class IpsecProtocol : IVpnProtocol
    {
        /// <summary>
        /// Used both as the device name of the phone book entry and as the name fragment that
        /// selects supported adapters.
        /// </summary>
        public const string DeviceName = @"(IKEv2)";
        public const string ProtocolName = @"IPSec";
        public const string AdapterServiceName = "RasAgileVpn";
        public const int Port = 500;

        private readonly IAuthorizationStringBuilderFactory _authorizationStringBuilderFactory;
        private readonly IpsecServerCatalog _serverCatalog;
        private readonly IRasFactory _rasFactory;
        private readonly INetworkInterfaceCatalog _networkInterfaceCatalog;
        private readonly IEntryCatalog _entryCatalog;
        /// <summary>
        /// Name of the single phone book entry this class owns; every create, look-up and removal
        /// uses it, so there is at most one such entry at a time.
        /// </summary>
        private readonly string _profileName;

        public IpsecProtocol(IAuthorizationStringBuilderFactory authorizationStringBuilderFactory, IpsecServerCatalog serverCatalog,
            IRasFactory rasFactory, INetworkInterfaceCatalog networkInterfaceCatalog, IProductInstance productInstance)
        {
            Check.NotNull(authorizationStringBuilderFactory, nameof(authorizationStringBuilderFactory));
            Check.NotNull(serverCatalog, nameof(serverCatalog));
            Check.NotNull(rasFactory, nameof(rasFactory));
            Check.NotNull(networkInterfaceCatalog, nameof(networkInterfaceCatalog));
            Check.NotNull(productInstance, nameof(productInstance));

            _authorizationStringBuilderFactory = authorizationStringBuilderFactory;
            _serverCatalog = serverCatalog;
            _rasFactory = rasFactory;
            _networkInterfaceCatalog = networkInterfaceCatalog;
            // The entry catalog is created once here and shared by every later connect and cleanup
            // call.
            _entryCatalog = _rasFactory.CreateEntryCatalog();
            _profileName = productInstance.PrimaryCanonicalName;
        }

        public string Name => ProtocolName;

        /// <summary>
        /// Appends one log entry for serverDomain; with no connection the entry is marked fault 1
        /// with endpoint IPAddress.Any, so a failed attempt logs fault=1 and 0.0.0.0. Returns the
        /// same consumer.
        /// </summary>
        private static IVpnConnectionLogConsumer FillConnectionLog(IVpnConnectionLogConsumer connectionLogConsumer,
            string serverDomain, IConnection connection = null)
        {
            IPAddress GetIPAddress()
            {
                // Reading the remote endpoint can throw RasException; it falls back to
                // IPAddress.Any so that logging never hides the real outcome of the attempt.
                try
                {
                    return connection?.RemoteEndPoint ?? IPAddress.Any;
                }
                catch (RasException)
                {
                    return IPAddress.Any;
                }
            }

            var remoteEndPoint = GetIPAddress();
            var fault = connection == null ? 1 : 0;

            connectionLogConsumer.AddEntry(new VpnConnectionLogEntry(host: serverDomain,
                protocol: 0,
                endPoint: remoteEndPoint,
                port: Port,
                fault: fault,
                reason: 0));
            return connectionLogConsumer;
        }

        /// <summary>
        /// Service names started, in this order, before every dial.
        /// </summary>
        internal static IEnumerable<string> RequiredServices()
        {
            yield return "RasMan";
            yield return "IKEEXT";
            yield return AdapterServiceName;
        }

        private static void EnsureRequiredServicesRunning()
        {
            foreach (var service in RequiredServices())
                RasServiceConfiguration.EnsureServiceStarted(service);
        }

        /// <summary>
        /// Keeps adapters whose service is RasAgileVpn or whose name contains "(IKEv2)"; an
        /// enumeration failure is logged and yields an empty collection instead of a faulted task.
        /// </summary>
        public Task<IReadOnlyCollection<NetworkAdapter>> GetSupportedNetworkAdaptersAsync()
        {
            try
            {
                return Task.FromResult((IReadOnlyCollection<NetworkAdapter>)NetworkAdapterManager.EnumerateNetworkAdapters(
                    adapter => adapter.ServiceName == AdapterServiceName || adapter.Name.Contains(DeviceName)).ToImmutableArray());
            }
            catch (NetworkAdapterException ex)
            {
                Logger.Warn(ex, "Failed to EnumerateNetworkAdapters");
                return Task.FromResult((IReadOnlyCollection<NetworkAdapter>)new NetworkAdapter[0]);
            }
        }

        /// <summary>
        /// Does no RAS work; it only loads configuration, with CancellationToken.None, so loading
        /// cannot be cancelled from here.
        /// </summary>
        public async Task<IVpnConnectionAttemptInfo> CreateConnectionAttemptAsync(VpnOptions options, ConnectionReportProperties reportProperties,
            IEnumerable<NetworkAdapter> adaptersToUse)
        {
            Check.NotNull(options, nameof(options));
            Check.NotNull(reportProperties, nameof(reportProperties));
            Check.NotNull(adaptersToUse, nameof(adaptersToUse));

            var virtualLocationInfo = new VpnConnectionProperties
            {
                ReportProperties = reportProperties
            };

            var connectionConfiguration = new IpsecConnectionConfiguration(_authorizationStringBuilderFactory,
                _serverCatalog, adaptersToUse.ToImmutableArray());

            await connectionConfiguration.LoadConfigurationAsync(options, virtualLocationInfo, CancellationToken.None).ConfigureAwait(false);

            return connectionConfiguration;
        }

        public async Task<IVpnConnection> ConnectAsync(IVpnConnectionAttemptInfo connectionAttemptInfo,
            IVpnConnectionLogConsumer connectionLogConsumer, CancellationToken cancellationToken)
        {
            Check.NotNull(connectionAttemptInfo, nameof(connectionAttemptInfo));
            Check.NotNull(connectionLogConsumer, nameof(connectionLogConsumer));

            // The attempt info must be the IpsecConnectionConfiguration returned by
            // CreateConnectionAttemptAsync.
            var configuration = (IpsecConnectionConfiguration)connectionAttemptInfo;

            try
            {
                EnsureRequiredServicesRunning();
                // Clearing the old entry first also hangs up this class's own leftover connection,
                // so that connection is gone before the active tunnel check runs.
                var entry = await EnsureDialEntry(configuration.Domain).ConfigureAwait(false);

                // Any other active tunnel stops the dial; the catch below still logs the fault and
                // removes the fresh entry.
                if (_networkInterfaceCatalog.HasActiveTunnelConnections())
                {
                    throw new VpnAdapterException(NetworkAdapterStatus.AddressAlreadyExists);
                }

                IConnection connection;
                ConnectionHandle connectionHandle;

                // The dialer is disposed on leaving the block, including after the return below
                // has built the IpsecConnection.
                using (var dialer = new Dialer(_rasFactory))
                {
                    connectionHandle = await dialer.DialAsync(entry, configuration.Credentials, cancellationToken).ConfigureAwait(false);
                    // A cancellation requested while dialing is raised here, sending control to
                    // the catch, which hangs up the connection made on the entry.
                    cancellationToken.ThrowIfCancellationRequested();

                    // The dialer yields only a handle, so the connection object is found by
                    // matching that handle in the active connection list.
                    connection = _rasFactory.CreateConnectionCatalog().EnumerateActiveConnections().FirstOrDefault(activeConnection =>
                        activeConnection.Handle == connectionHandle);

                    if (connection == null)
                    {
                        throw new VpnException("Can not find connection in active connections list");
                    }

                    FillConnectionLog(connectionLogConsumer, configuration.Domain, connection);

                    // Disposing the returned connection invokes OnConnectionDisposedAsync, which
                    // hangs up and removes the phone book entry.
                    return new IpsecConnection(_rasFactory,
                        connection,
                        _networkInterfaceCatalog, OnConnectionDisposedAsync);
                }
            }
            catch
            {
                // Any failure, cancellation included, logs a fault entry, tears down the entry and
                // its connection, then rethrows the caught exception.
                FillConnectionLog(connectionLogConsumer, configuration.Domain);
                await DisconnectAndRemoveOldEntry().ConfigureAwait(false);
                throw;
            }
            finally
            {
                // Runs after either the success or the failure log entry, so the consumer is
                // completed in both cases.
                connectionLogConsumer.Complete();
            }
        }

        /// <summary>
        /// RAS errors while clearing or creating the entry become VPN exceptions; other exceptions
        /// pass through unchanged.
        /// </summary>
        private async Task<IEntry> EnsureDialEntry(string serverDomain)
        {
            try
            {
                await DisconnectAndRemoveOldEntry().ConfigureAwait(false);
                return CreateNewEntry(serverDomain);
            }
            catch (RasException ex)
            {
                throw ex.ToVpnException();
            }
        }

        private IEntry CreateNewEntry(string serverDomain)
        {
            Logger.Trace($"Creating new phone book entry {_profileName}");
            return _entryCatalog.AddVpnEntry(_profileName, DeviceName, serverDomain);
        }

        /// <summary>
        /// Does nothing when no entry exists; otherwise hangs up the first active connection whose
        /// EntryId matches before removing the entry.
        /// </summary>
        private async Task DisconnectAndRemoveOldEntry()
        {
            if (_entryCatalog.TryGetEntry(_profileName, out var entry))
            {
                var connection = _rasFactory.CreateConnectionCatalog().EnumerateActiveConnections().FirstOrDefault(candidate =>
                    candidate.EntryId == entry.Id);

                if (connection != null)
                {
                    Logger.Trace($"Hang up active connection {_profileName}");
                    await connection.HangUp().ConfigureAwait(false);
                }

                Logger.Trace($"Removing existing phone book entry {_profileName}");
                _entryCatalog.RemoveEntry(_profileName);
            }
        }

        /// <summary>
        /// Disposal callback; RAS failures are only logged so they do not surface from disposal,
        /// while other exceptions still propagate.
        /// </summary>
        private async Task OnConnectionDisposedAsync()
        {
            try
            {
                await DisconnectAndRemoveOldEntry().ConfigureAwait(false);
            }
            catch (RasException ex)
            {
                Logger.Warn(ex, "Failed to purge phone book entry.");
            }
        }

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// Translates RAS error codes: the codes listed below become a VpnException carrying the RAS
    /// message, all others a VpnAdapterException with a status and the code.
    /// </summary>
    internal static class RasExceptionExtensions
    {
        public static NetworkAdapterStatus ToNetworkAdapterStatus(this RasException rasException)
        {
            // This is the only code mapped to a specific adapter status.
            if (rasException.ErrorCode == 817)
            {
                return NetworkAdapterStatus.AddressAlreadyExists;
            }

            return NetworkAdapterStatus.UndefinedError;
        }

        public static Exception ToVpnException(this RasException rasException)
        {
            switch (rasException.ErrorCode)
            {
                case 809:
                case 868:
                case 13801:
                case 13868:
                {
                    return new VpnException(rasException.Message, rasException);
                }
                default:
                {
                    // For example, code 817 gives VpnAdapterException(AddressAlreadyExists,
                    // "ErrorCode=817."), and any other unlisted code gives UndefinedError.
                    return new VpnAdapterException(ToNetworkAdapterStatus(rasException), $"ErrorCode={rasException.ErrorCode}.", rasException);
                }
            }
        }
    }
}
