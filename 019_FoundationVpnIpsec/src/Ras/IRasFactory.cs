namespace Foundation.Vpn.Ipsec.Ras
{
    /// <summary>
    /// Factory of RAS services
    /// </summary>
    internal interface IRasFactory
    {
        /// <summary>
        /// Get a connection watcher.
        /// </summary>
        /// <returns>Connection watcher.</returns>
        IConnectionWatcher CreateConnectionWatcher();

        /// <summary>
        /// Get a RAS dialer.
        /// </summary>
        /// <returns>Dialer.</returns>
        IDialer CreateDialer();

        /// <summary>
        /// Get a connection catalog.
        /// </summary>
        /// <returns>Connection catalog.</returns>
        IConnectionCatalog CreateConnectionCatalog();

        /// <summary>
        /// Get an entry catalog.
        /// </summary>
        /// <returns>Entry catalog.</returns>
        IEntryCatalog CreateEntryCatalog();
    }
}
