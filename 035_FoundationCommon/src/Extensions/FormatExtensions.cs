using System.Collections.Generic;
using System.Linq;

namespace Foundation.Extensions
{
    public static class FormatExtensions
    {
        /// <summary>
        /// Lists the items for a log line, e.g. "[a, b]"; a null sequence gives "null".
        /// </summary>
        public static string Format<T>(this IEnumerable<T> items)
        {
            return items == null ? "null" : "[" + string.Join(", ", items.Select(x => x?.ToString())) + "]";
        }
    }
}
