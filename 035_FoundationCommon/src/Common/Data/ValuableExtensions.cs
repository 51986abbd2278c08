namespace Foundation.Common.Data
{
    public static class ValuableExtensions
    {
        /// <summary>
        /// Gives the provider as a settable valuable when it is one; otherwise valuable is null.
        /// </summary>
        public static bool TryGetValuable<T>(this IValueProvider<T> provider, out IValuable<T> valuable)
        {
            valuable = provider as IValuable<T>;
            return valuable != null;
        }
    }
}
