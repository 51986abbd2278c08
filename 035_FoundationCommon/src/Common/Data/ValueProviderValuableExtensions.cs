using System.Diagnostics;

namespace Foundation.Common.Data
{
    public static class ValueProviderValuableExtensions
    {
        /// <summary>
        /// The provider as a settable valuable. A read-only provider gives a valuable held in memory
        /// only, starting with the provider's value; a missing one (null) starts with
        /// <paramref name="defaultValue"/>. <paramref name="name"/> names the value in the trace.
        /// </summary>
        public static IValuable<T> GetValuableOrDefault<T>(this IValueProvider<T> provider, T defaultValue, string name)
        {
            if (provider.TryGetValuable(out var valuable))
            {
                return valuable;
            }

            Trace.TraceWarning("Value '{0}' cannot be set; changes are kept in memory only.", name);
            return Valuable.Create(provider == null ? defaultValue : provider.Value);
        }
    }
}
