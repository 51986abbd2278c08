/*
 * Runs a background loop that launches the service and probes it over RPC until the communication
 * channel reports it is established. Initialize subscribes to the channel's Establish and Drop
 * events and starts the first loop. A Drop starts another loop, and Establish cancels every token
 * the allocator has handed out, which ends any loop that is running. Loops are enqueued on one
 * shared TaskQueue. DisposeAsync unsubscribes, cancels, disposes the queue and only then stops the
 * service.
 */
using System;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Threading;
using Foundation.Composition;
using Foundation.Rpc.Client;
using JetBrains.Annotations;
using NLog;
using Vpn.Client.Rpc;

namespace Vpn.Client.Sdk.Management
{
    internal sealed class ServiceLauncherService : IModuleScopeService, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// The pause between launch attempts while the connection is not yet established.
        /// </summary>
        private static readonly TimeSpan ResetInterval = TimeSpan.FromMilliseconds(500);

        private readonly IServiceCommunication _serviceCommunication;

        private readonly IServiceLauncher _serviceLauncher;

        private readonly IServiceManagement _serviceManagement;

        private readonly CancelAllTokensAllocator _tokensAllocator;

        private readonly TaskQueue _taskQueue;

        /// <inheritdoc />
        public ServiceLauncherService(
            [NotNull] IServiceCommunication serviceCommunication,
            [NotNull] IServiceLauncher serviceLauncher,
            [NotNull] IServiceManagement serviceManagement)
        {
            serviceCommunication.NotNull(nameof(serviceCommunication));
            serviceLauncher.NotNull(nameof(serviceLauncher));
            serviceManagement.NotNull(nameof(serviceManagement));
            _serviceCommunication = serviceCommunication;
            _serviceLauncher = serviceLauncher;
            _serviceManagement = serviceManagement;
            _tokensAllocator = new CancelAllTokensAllocator();
            _taskQueue = new TaskQueue();
        }

        public void Initialize()
        {
            _serviceCommunication.Establish += HandleEstablish;
            _serviceCommunication.Drop += HandleDrop;

            // Task.Run lets Initialize return without waiting for the first launch attempt.
            Task.Run(TryLaunchServiceAsync);
        }

        public async ValueTask DisposeAsync()
        {
            // Unsubscribing first keeps a late Drop from starting a new loop after the
            // cancellation below.
            _serviceCommunication.Establish -= HandleEstablish;
            _serviceCommunication.Drop -= HandleDrop;

            _tokensAllocator.Cancel();

            await _taskQueue.DisposeAsync().ConfigureAwait(false);

            if (!_serviceLauncher.Stop())
            {
                Logger.Error("Failed to stop the service.");
            }
        }

        public void Dispose()
        {
        }

        private async Task TryLaunchServiceAsync()
        {
            // The allocated token is released once the enqueued loop has finished.
            using (_tokensAllocator.AllocateCancellationToken(out var cancellationToken))
            {
                await _taskQueue.Enqueue(async cancellation =>
                {
                    try
                    {
                        // Checked on every pass, so a loop that starts after the connection is
                        // already established does nothing.
                        while (!_serviceCommunication.IsEstablished && !cancellation.IsCancellationRequested)
                        {
                            var result = await _serviceLauncher.Launch().ConfigureAwait(false);
                            if (!result)
                            {
                                Logger.Error("Failed to launch the service.");
                            }

                            // Launch takes no token and can block for up to ten seconds, so
                            // cancellation is checked again before probing.
                            cancellation.ThrowIfCancellationRequested();

                            // Launch only starts the service process; this call is what reaches
                            // the service over RPC.
                            TryConnectToService();

                            // A cancelled delay throws, and the catch below ends the loop without
                            // logging.
                            await Task.Delay(ResetInterval, cancellation).ConfigureAwait(false);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }, cancellationToken).ConfigureAwait(false);
            }
        }
        
        private void HandleDrop([NotNull] object sender, EventArgs e)
        {
            Logger.Trace(nameof(HandleDrop));

            Task.Run(TryLaunchServiceAsync);
        }

        private void HandleEstablish([NotNull] object sender, EventArgs e)
        {
            Logger.Trace(nameof(HandleEstablish));

            // Ends every running loop, because the connection now exists.
            _tokensAllocator.Cancel();
        }

        private void TryConnectToService()
        {
            try
            {
                // Only the call itself matters here; the returned state is ignored.
                _serviceManagement.GetConnectionState();
            }
            catch (ServiceCommunicationException)
            {
                // We are trying to connect to the service, not ready? Adding it to log makes it confused.
            }
        }

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    }
}
