namespace Foundation.Common.Contracts
{
    internal static class Debug
    {
        /// <summary>
        /// Asserts (in debug builds) that <paramref name="value"/> is not null.
        /// </summary>
        public static void AssertNotNull(object value, string name)
        {
            System.Diagnostics.Debug.Assert(value != null, name + " is null.");
        }
    }
}
