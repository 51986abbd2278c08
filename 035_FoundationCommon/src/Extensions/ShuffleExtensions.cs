using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Foundation.Annotations;

namespace Foundation.Extensions
{
    public static class ShuffleExtensions
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// A copy of the items in random order.
        /// </summary>
        [NotNull]
        public static IReadOnlyList<T> Shuffle<T>([NotNull] this IEnumerable<T> source)
        {
            var items = Check.NotNull(source, nameof(source)).ToArray();
            lock (Random)
            {
                for (var i = items.Length - 1; i > 0; i--)
                {
                    var j = Random.Next(i + 1);
                    (items[i], items[j]) = (items[j], items[i]);
                }
            }

            return new ReadOnlyCollection<T>(items);
        }

        /// <summary>
        /// A read-only view of the array.
        /// </summary>
        [NotNull]
        public static IReadOnlyList<T> AsReadOnly<T>([NotNull] this T[] array) => Array.AsReadOnly(Check.NotNull(array, nameof(array)));
    }
}
