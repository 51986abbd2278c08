using System.Collections.Generic;
using System.Linq;

namespace Foundation.Extensions
{
    public static class ReadOnlyCollectionExtensions
    {
        /// <summary>
        /// A read-only copy of the items.
        /// </summary>
        public static IReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> items)
        {
            return items.ToList().AsReadOnly();
        }
    }
}
