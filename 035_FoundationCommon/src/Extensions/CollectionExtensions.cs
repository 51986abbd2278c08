using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Foundation.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// A read-only copy of the items; <paramref name="capacity"/> is the expected count.
        /// </summary>
        public static IReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> items, int capacity)
        {
            var list = new List<T>(capacity);
            list.AddRange(items);
            return new ReadOnlyCollection<T>(list);
        }
    }
}
