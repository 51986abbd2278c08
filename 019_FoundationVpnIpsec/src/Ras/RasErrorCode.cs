namespace Foundation.Vpn.Ipsec.Ras
{
    /// <summary>
    /// Error codes for RAS. NOTE: This is not everything, just a subset for what we currently need in our codebase.
    /// </summary>
    internal static class RasErrorCode
    {
        /// <summary>
        /// RAS base error. To be added to all erros.
        /// </summary>
        private const int RASBASE = 600;

        /// <summary>
        /// Success.
        /// </summary>
        public const int Success = 0;

        /// <summary>
        /// Entry buffer size is too small.
        /// </summary>
        public const int ErrorBufferTooSmall = RASBASE + 3;

        /// <summary>
        /// Invalid or no connection.
        /// </summary>
        public const int ErrorNoConnection = RASBASE + 68;
    }
}
