namespace Foundation.ServiceDiscovery.Internal.Providers.Web
{
    /// <summary>
    /// The error categories of the "sd_report" event.
    /// </summary>
    internal static class ServiceDiscoveryError
    {
        /// <summary>
        /// The service could not be reached, or it refused the request.
        /// </summary>
        public const int Connect = 1;

        /// <summary>
        /// The service answered with a document that is not a discovery document.
        /// </summary>
        public const int Protocol = 2;
    }
}
