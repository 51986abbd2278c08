/*
 * Helpers that accept a null collection, for argument checks and for compact log text.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calmedor.Common
{
    public static class CollectionExtensions
    {
        public static bool IsEmptyOrWithNulls<T>(this ICollection<T> src)
        {
            return src == null || src.Count == 0 || src.Any(x => x == null);
        }

        public static string StringJoin<T>(this ICollection<T> src)
        {
            if (src == null)
                return "null";
            // Null gives "null" and an empty collection gives "0", so log text is never blank;
            // {1,2} gives "1,2".
            return src.Count > 0 ? string.Join(",", src) : "0";
        }
    }
}
