/*
 * Owns the one client channel to the service and guards it with a lock for all callers. GetChannel
 * creates and opens a channel on first use or after a fault, subscribes it to service events and
 * raises Establish in the background. A Faulted event aborts the channel, clears it so the next
 * call reopens one, and raises Drop. Dispose raises Disposing, then closes an open channel,
 * falling back to Abort if closing fails, and refuses any further channels.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Foundation.Rpc.Client.Internal
{
    sealed class ServiceCommunication : IServiceCommunication, IServiceCommunicationInternal, IEstablishedChannelProvider, IDisposable
    {
        [NotNull]
        private readonly IChannelFactory _channelFactory;

        [NotNull]
        private readonly ICallbackChannel _callbackChannel;

        /// <summary>
        /// Guards _channel and the disposal check made inside Dispose.
        /// </summary>
        [NotNull]
        private readonly object _channelLock;

        /// <summary>
        /// Null before the first GetChannel, after a fault and after disposal.
        /// </summary>
        [CanBeNull]
        private IChannel _channel;

        /// <summary>
        /// Set only inside the lock at the end of Dispose; it is read without the lock for the
        /// early return.
        /// </summary>
        private bool _isDisposed;

        public ServiceCommunication([NotNull] IChannelFactory channelFactory, [NotNull] ICallbackChannel callbackChannel)
        {
            _channelFactory = channelFactory;
            _callbackChannel = callbackChannel;
            _channelLock = new object();
        }

        public event EventHandler Establish;

        public event EventHandler<DropEventArgs> Drop;

        public event EventHandler Disposing;

        public bool IsEstablished
        {
            get
            {
                lock (_channelLock)
                {
                    return _channel != null;
                }
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Raised before the lock is taken and while the channel is still available, so
            // handlers can still call GetChannel.
            Disposing?.Invoke(this, EventArgs.Empty);

            lock (_channelLock)
            {
                // The check under the lock is the one that counts; the unlocked check above only
                // skips repeated calls.
                if (_isDisposed)
                {
                    return;
                }

                var communicationObject = _channel as ICommunicationObject;
                if (communicationObject != null)
                {
                    // The fault handler is detached first, so from here on it cannot run for this
                    // channel.
                    communicationObject.Faulted -= CommunicationObjectOnFaulted;

                    // Only an Opened channel is closed; a channel in any other state is just
                    // released from the field.
                    if (communicationObject.State == CommunicationState.Opened)
                    {
                        try
                        {
                            _channel.UnsubscribeFromEvents();

                            // Close gets only 5 ms; if it throws CommunicationException or
                            // TimeoutException, the channel is aborted instead.
                            var timeout = TimeSpan.FromMilliseconds(5);
                            communicationObject.Close(timeout);
                        }
                        catch (CommunicationException)
                        {
                            communicationObject.Abort();
                        }
                        catch (TimeoutException)
                        {
                            communicationObject.Abort();
                        }
                    }

                    _channel = null;
                }

                // Set last and under the lock, so a GetChannel call running at the same time
                // either gets the channel before disposal or throws ObjectDisposedException
                // afterwards.
                _isDisposed = true;
            }
        }

        public IChannel GetChannel()
        {
            lock (_channelLock)
            {
                ThrowIfDisposed();

                // Also null after the fault handler cleared it, so the next call reconnects
                // without the caller doing anything.
                if (_channel == null)
                {
                    // Establish is raised on a thread-pool task, so its handlers never run while
                    // the lock is held; they may run before or after the channel is returned.
                    _channel = CreateNewChannel();

                    // No need to wait for this to run: 
                    Task.Run(() => Establish?.Invoke(this, EventArgs.Empty));
                }

                return _channel;
            }
        }

        [NotNull]
        private IChannel CreateNewChannel()
        {
            var channel = _channelFactory.Create(_callbackChannel);
            // Channels from the factory must implement ICommunicationObject, or this cast throws
            // InvalidCastException.
            var communicationObject = (ICommunicationObject) channel;

            try
            {
                // Opening is limited to 100 ms. On any failure, the timeout included, the channel
                // is aborted and the exception reaches the GetChannel caller, with _channel left
                // null.
                var timeout = TimeSpan.FromMilliseconds(100);
                communicationObject.Open(timeout);

                channel.SubscribeToEvents();

                // Attached only after a successful open and event subscription, so a channel that
                // failed to open never raises Drop.
                communicationObject.Faulted += CommunicationObjectOnFaulted;
                return channel;
            }
            catch
            {
                communicationObject.Abort();
                throw;
            }
        }

        private void CommunicationObjectOnFaulted([NotNull] object sender, [NotNull] EventArgs e)
        {
            ((ICommunicationObject) sender).Abort();

            // Clearing the field under the lock makes the next GetChannel open a fresh channel;
            // Drop is raised after the lock is released.
            lock (_channelLock)
            {
                _channel = null;
            }

            Drop?.Invoke(this, new DropEventArgs(true));
        }

        private void ThrowIfDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("ServiceCommunication");
            }
        }
    }
}
