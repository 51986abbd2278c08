using System;
using System.Threading;
using Calmedor.Common;

namespace Calmedor.VpnLib.Vpn
{
    public partial class Connection
    {
        private partial class ConnectionWorker
        {
            /// <summary>
            /// Pause before a tunnel is dialed again, so a failing dial is not repeated at once.
            /// </summary>
            private static readonly TimeSpan RetryPause = TimeSpan.FromSeconds(2);

            /// <summary>
            /// Starts reconnecting a dropped tunnel: the loop dials again now and after each drop
            /// that Signal reports, until Cancel.
            /// </summary>
            public void Start()
            {
                lock (_sync)
                {
                    Cancel();
                    _cancellation = new CancellationTokenSource();
                    Volatile.Write(ref _signaled, true);
                    _signal.Set();
                    StartLoop();
                }
            }

            /// <summary>
            /// Ends the reconnecting (the tunnel is up again, or the user disconnected).
            /// </summary>
            public void Cancel()
            {
                lock (_sync)
                {
                    Volatile.Write(ref _signaled, false);
                    _cancellation?.CancelSafe();
                }
            }

            private void RunReconnectLoop(CancellationToken token)
            {
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        _signal.Wait(token);
                        _signal.Reset();
                        if (token.WaitHandle.WaitOne(RetryPause))
                        {
                            return;
                        }
                        _connection._logger.Debug("Reconnecting");
                        _connection.ConnectCore();
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
