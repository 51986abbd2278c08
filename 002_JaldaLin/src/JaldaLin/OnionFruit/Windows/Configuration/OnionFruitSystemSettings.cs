namespace JaldaLin.OnionFruit.Windows.Configuration
{
    /// <summary>
    /// Provides static access for configuration settings which cannot be set by the user
    /// </summary>
    public static class OnionFruitSystemSettings
    {
        private static ushort? _socksPort;

        private const ushort DefaultPort = 9050;

        /// <summary>
        /// The default Tor SOCKS port
        /// </summary>
        public static ushort SocksPort
        {
            get
            {
                // The port is filled in lazily on first read and is never null afterwards, so
                // every caller sees the same value.
                if (_socksPort == null)
                {
                    _socksPort = DefaultPort;
                }

                return _socksPort.Value;
            }
        }

        /// <summary>
        /// Loopback only, so the SOCKS endpoint is reachable just from this machine.
        /// </summary>
        public const string SocksAddress = "127.0.0.1";

        /// <summary>
        /// The maximum number of days before assets older than will be redownloaded
        /// </summary>
        public const int AssetsMaxAge = 7;
    }
}
