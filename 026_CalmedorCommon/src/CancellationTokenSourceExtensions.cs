/*
 * Cancels a token source, doing nothing for a null source and ignoring the ObjectDisposedException
 * raised once it is disposed.
 */
using System.Threading;

namespace Calmedor.Common
{
    public static class CancellationTokenSourceExtensions
    {
        public static void CancelSafe(this CancellationTokenSource src)
        {
            try
            {
                src?.Cancel();
            }
            catch (System.ObjectDisposedException)
            {
            }
        }
    }
}
