using System;
using System.Threading.Tasks;

namespace Vpn.Client.Sdk
{
    /// <summary>
    /// The asynchronous counterpart of Foundation.Common's TryDispose; only this assembly calls it.
    /// </summary>
    internal static class AsyncDisposableExtensions
    {
        /// <summary>
        /// Disposes the object asynchronously when it is asynchronously disposable; false when it is
        /// null or not.
        /// </summary>
        public static async Task<bool> TryAsyncDispose(this object instance)
        {
            if (instance is IAsyncDisposable disposable)
            {
                await disposable.DisposeAsync().ConfigureAwait(false);
                return true;
            }

            return false;
        }
    }
}
