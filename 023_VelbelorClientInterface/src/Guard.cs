using System;

namespace Velbelor.Client.Interface
{
    /// <summary>
    /// Argument checks that return the checked value.
    /// </summary>
    internal static class Guard
    {
        public static T NotNull<T>(T value, string name) where T : class
        {
            if (value == null)
                throw new ArgumentNullException(name);

            return value;
        }

        public static T ArgumentNotNull<T>(T value, string name) where T : class
        {
            return NotNull(value, name);
        }
    }

    internal static class Requires
    {
        public static T NotNull<T>(T value, string name) where T : class
        {
            return Guard.NotNull(value, name);
        }
    }
}
