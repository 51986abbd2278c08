using System;
using System.Collections.Generic;
using System.Threading;
using Foundation.Common;

namespace Vpn.Client.Sdk
{
    /// <summary>
    /// Hands out cancellation tokens and cancels, at once, every token that is allocated at the
    /// time; a token allocated afterwards starts uncancelled. Declared nowhere else (Foundation.Common
    /// lacks it); only this assembly uses it.
    /// </summary>
    internal sealed class CancelAllTokensAllocator
    {
        private readonly object _lock = new object();
        private readonly HashSet<CancellationTokenSource> _sources = new HashSet<CancellationTokenSource>();

        /// <summary>
        /// The token stays allocated until the returned object is disposed.
        /// </summary>
        public IDisposable AllocateCancellationToken(out CancellationToken token)
        {
            var source = new CancellationTokenSource();
            lock (_lock)
            {
                _sources.Add(source);
            }

            token = source.Token;
            return Disposable.Create(() =>
            {
                lock (_lock)
                {
                    _sources.Remove(source);
                }

                source.Dispose();
            });
        }

        public void Cancel()
        {
            lock (_lock)
            {
                foreach (var source in _sources)
                {
                    source.Cancel();
                }
            }
        }
    }
}
