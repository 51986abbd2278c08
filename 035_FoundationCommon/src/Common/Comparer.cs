using System;
using System.Collections.Generic;

namespace Foundation.Common
{
    /// <summary>
    /// Comparers for sorted sets of common types.
    /// </summary>
    public static class Comparer
    {
        /// <summary>
        /// Orders URIs by their absolute text, ordinally.
        /// </summary>
        public static IComparer<Uri> AbsoluteUriOrdinal { get; } =
            Comparer<Uri>.Create((x, y) => string.CompareOrdinal(x?.AbsoluteUri, y?.AbsoluteUri));
    }
}
