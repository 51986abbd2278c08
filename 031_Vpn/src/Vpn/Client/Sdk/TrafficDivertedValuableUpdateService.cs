/*
 * Mirrors the service's connection state into the "IsTrafficDiverted" value provider, from the
 * moment Initialize subscribes to ConnectionStateChanged until Dispose unsubscribes.
 */
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Composition;
using JetBrains.Annotations;
using NLog;
using Vpn.Client.Rpc;
using Vpn.Common.Rpc;

namespace Vpn.Client.Sdk
{
    internal sealed class TrafficDivertedValuableUpdateService : IModuleScopeService, System.IDisposable
    {
        private readonly IValueProvider<Bool> _isTrafficDiverted;
        private readonly IServiceManagement _serviceManagement;

        public TrafficDivertedValuableUpdateService([NotNull] IValueProviderCatalog valueProviderCatalog, IServiceManagement serviceManagement)
        {
            valueProviderCatalog.NotNull(nameof(valueProviderCatalog));
            serviceManagement.NotNull(nameof(serviceManagement));
            // Looked up once by this name, so every change writes to the same provider.
            _isTrafficDiverted = valueProviderCatalog.Get<Bool>("IsTrafficDiverted");
            _serviceManagement = serviceManagement;
        }

        public void Initialize()
        {
            _serviceManagement.ConnectionStateChanged += HandleConnectionStateChanged;
        }

        public void Dispose()
        {
            _serviceManagement.ConnectionStateChanged -= HandleConnectionStateChanged;
        }

        private void HandleConnectionStateChanged([NotNull] object sender, ValueEventArgs<ConnectionState> e)
        {
            // Only Connected maps to true; every other state writes false. A rejected write is
            // logged as a warning and the event is otherwise ignored.
            if (!_isTrafficDiverted.TrySetValue((Bool)(e.Value == ConnectionState.Connected)))
               Logger.Warn("Unable to change valuable IsTrafficDiverted");
        }

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    }
}
