using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Foundation.Annotations;

namespace Foundation.Extensions
{
    public static class EnumerableExtensions
    {
        [NotNull]
        public static IReadOnlyList<T> ToReadOnlyList<T>([NotNull] this IEnumerable<T> source)
        {
            return new ReadOnlyCollection<T>(Check.NotNull(source, nameof(source)).ToList());
        }
    }
}
