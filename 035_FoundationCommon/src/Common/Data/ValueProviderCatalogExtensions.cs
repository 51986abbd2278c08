using System.Collections.Generic;
using Foundation.Annotations;

namespace Foundation.Common.Data
{
    public static class ValueProviderCatalogExtensions
    {
        /// <summary>
        /// The value registered under the name, or a provider of <paramref name="defaultValue"/>
        /// when none is.
        /// </summary>
        [NotNull]
        public static IValueProvider<T> Get<T>([NotNull] this IValueProviderCatalog catalog, string name, T defaultValue)
        {
            Check.NotNull(catalog, nameof(catalog));

            try
            {
                return catalog.Get<T>(name);
            }
            catch (KeyNotFoundException)
            {
                return ValueProvider.Create(defaultValue);
            }
        }
    }
}
