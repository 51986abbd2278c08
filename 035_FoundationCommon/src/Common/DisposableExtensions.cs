using System;

namespace Foundation.Common
{
    public static class DisposableExtensions
    {
        /// <summary>
        /// Disposes the object when it is disposable; false when it is null or not disposable.
        /// </summary>
        public static bool TryDispose(this object instance)
        {
            if (instance is IDisposable disposable)
            {
                disposable.Dispose();
                return true;
            }

            return false;
        }
    }
}
