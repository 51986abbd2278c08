using System;

namespace Foundation.Common
{
    /// <summary>
    /// Raises an event only when it has handlers, so callers need no null check.
    /// </summary>
    public static class EventHandlerExtensions
    {
        public static void SafeEmit<T>(this ValueEventHandler<T> handler, object sender, T value)
        {
            handler?.Invoke(sender, new ValueEventArgs<T>(value));
        }

        public static void SafeInvoke<T>(this EventHandler<T> handler, object sender, T args)
        {
            handler?.Invoke(sender, args);
        }

        public static void SafeInvoke(this EventHandler handler, object sender, EventArgs args)
        {
            handler?.Invoke(sender, args);
        }
    }
}
