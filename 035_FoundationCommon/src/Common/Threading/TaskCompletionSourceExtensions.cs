using System;
using System.Threading.Tasks;

namespace Foundation.Common.Threading
{
    public static class TaskCompletionSourceExtensions
    {
        /// <summary>
        /// Faults the task with <paramref name="exception"/> unless it has already completed.
        /// </summary>
        public static bool SafeSetException<T>(this TaskCompletionSource<T> source, Exception exception)
        {
            return source.TrySetException(exception);
        }
    }
}
