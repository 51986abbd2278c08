using System;

namespace Foundation.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// True when every bit of <paramref name="flags"/> is set in <paramref name="value"/>.
        /// </summary>
        public static bool HasFlags<T>(this T value, T flags)
            where T : struct, Enum
        {
            return value.HasFlag(flags);
        }
    }
}
