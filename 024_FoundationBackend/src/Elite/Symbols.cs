namespace Foundation.Backend.Elite
{
    /// <summary>
    /// Stand-in for the string decryptor of the protected build: the names and keys that
    /// ApiClientConfiguration reads are hidden in the original and decoded at run time. This
    /// stand-in decodes nothing: each member gives its own name as text.
    /// </summary>
    internal static class Symbols
    {
        public static string TokenKeySecureSeed => nameof(TokenKeySecureSeed);

        public static string TokenKeySecureName => nameof(TokenKeySecureName);

        public static string UseDirectEndpointPropertyName => nameof(UseDirectEndpointPropertyName);

        public static string TwoLetterCurrentCultureProviderName => nameof(TwoLetterCurrentCultureProviderName);

        public static string DeviceDesignationProviderName => nameof(DeviceDesignationProviderName);

        public static string TimeZoneProviderName => nameof(TimeZoneProviderName);

        public static string DataContainerName => nameof(DataContainerName);

        public static string CachedEndpointsKey => nameof(CachedEndpointsKey);

        public static string QuirkApiClientSvcProxyApiUri => nameof(QuirkApiClientSvcProxyApiUri);
    }
}
