/*
 * Keeps the user's public IP information current and raises UserIPInformationChanged each time a
 * fetch succeeds. Initialize enqueues one fetch on the plain task queue; after that, each
 * connection state change enqueues work on a second queue obtained from the first through
 * CreateCancelPrevious. Connected and Disconnected enqueue a fetch, and any other state enqueues
 * an empty action. Each fetch makes up to three attempts and stops early when its cancellation
 * token is signalled. Until a fetch succeeds, readers see an empty placeholder instead of null;
 * reads and writes of the value go through one lock.
 */
namespace Vpn.Client.Services.UserIP
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Connection;
    using Foundation.Annotations;
    using Foundation.Common;
    using Foundation.Common.Threading;
    using Foundation.Networking.Web;
    using Infrastructure.Initialization;
    using NLog;

    internal sealed class UserIPInformationService : IUserIPInformationService, IInitializable, IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IConnectionStateInfo _connectionStateInfo;
        private readonly IIPInformationService _ipInformationService;
        private readonly TaskQueue _taskQueue;
        private readonly ITaskQueue _cancelPreviousTaskQueue;
        private readonly object _userIPInformationLock;
        /// <summary>
        /// Starts as DefaultIPInformation, so UserIPInformation never returns null, even before the
        /// first fetch.
        /// </summary>
        private IIPInformation _userIPInformation;

        public UserIPInformationService(IConnectionStateInfo connectionStateInfo, IIPInformationService ipInformationService)
        {
            Check.NotNull(connectionStateInfo, nameof(connectionStateInfo));
            Check.NotNull(ipInformationService, nameof(ipInformationService));

            _connectionStateInfo = connectionStateInfo;
            _ipInformationService = ipInformationService;
            _taskQueue = new TaskQueue();
            // Derived from _taskQueue, so both queues share the underlying queue that Dispose
            // tears down.
            _cancelPreviousTaskQueue = _taskQueue.CreateCancelPrevious();
            _userIPInformationLock = new object();
            _userIPInformation = new DefaultIPInformation();
            // Subscribed in the constructor rather than in Initialize, so state changes can
            // enqueue fetches even before Initialize runs.
            _connectionStateInfo.StateChanged += HandleConnectionStateChanged;
        }

        public event ValueEventHandler<IIPInformation> UserIPInformationChanged;

        public IIPInformation UserIPInformation
        {
            get
            {
                lock (_userIPInformationLock)
                {
                    return _userIPInformation;
                }
            }

            private set
            {
                lock (_userIPInformationLock)
                {
                    _userIPInformation = value;
                }
                // Raised after the lock is released, so handler code never runs while the lock is
                // held; handlers receive the value just stored.
                UserIPInformationChanged?.Invoke(this, new ValueEventArgs<IIPInformation>(value));
            }
        }

        public void Initialize()
        {
            _taskQueue.Enqueue(UpdateAsync);
        }

        public void Dispose()
        {
            _connectionStateInfo.StateChanged -= HandleConnectionStateChanged;
            // Unsubscribing first keeps state changes from enqueuing new work onto a queue that is
            // being disposed.
            _taskQueue.Dispose();
        }

        private void HandleConnectionStateChanged(object sender, ValueEventArgs<ConnectionState> e)
        {
            switch (e.Value)
            {
                case ConnectionState.Disconnected:
                case ConnectionState.Connected:
                    _cancelPreviousTaskQueue.Enqueue(UpdateAsync);
                    break;

                default:
                    // Any state other than Connected or Disconnected enqueues an empty action
                    // instead of a fetch, so no IP lookup starts while the connection is between
                    // those two states.
                    _cancelPreviousTaskQueue.Enqueue(() => { });
                    break;
            }
        }

        /// <summary>
        /// Tries up to three times with a 3000 ms pause after each failure; the pause also follows
        /// the third failure, so three failures cost about 9 s of waiting and leave the value
        /// unchanged. On cancellation, the fetch's OperationCanceledException is swallowed, the
        /// delay with the already cancelled token ends at once, and the check at the top of the
        /// loop then exits.
        /// </summary>
        private async Task UpdateAsync(CancellationToken cancellationToken)
        {
            const int delayOnError = 3000;
            const int retryCount = 3;
            for (var i = 0; i < retryCount; ++i)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                try
                {
                    var userIPInformation =
                        await _ipInformationService.GetIPInformationAsync(cancellationToken).ConfigureAwait(false);
                    // Assigning through the property stores the value under the lock and raises
                    // the change event; the break then ends the retries.
                    UserIPInformation = userIPInformation;
                    break;
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "Failed to update user IP information");
                }
                try
                {
                    await Task.Delay(delayOnError, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// Placeholder with a null Address and empty strings, returned until the first successful
        /// fetch replaces it.
        /// </summary>
        private sealed class DefaultIPInformation : IIPInformation
        {
            public IPAddress Address { get; }

            public string InternetServiceProvider { get; } = string.Empty;

            public string CountryCode { get; } = string.Empty;
        }
    }
}
