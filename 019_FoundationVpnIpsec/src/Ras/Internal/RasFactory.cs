using System.IO;
using Foundation.Annotations;
using Foundation.Sdk;

namespace Foundation.Vpn.Ipsec.Ras.Internal
{
    /// <summary>
    /// RAS interaction API
    /// </summary>
    internal sealed class RasFactory : IRasFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RasFactory"/> class.
        /// </summary>
        /// <param name="productInstance">Product instance for path determination.</param>
        public RasFactory([NotNull] IProductInstance productInstance)
        {
            // Rejecting null here makes the failure show up at construction, not later in
            // CreateEntryCatalog.
            Check.NotNull(productInstance, nameof(productInstance));

            _productInstance = productInstance;
        }

        /// <summary>
        /// Factory method for creating new connection watcher.
        /// </summary>
        /// <returns>Connection watcher.</returns>
        public IConnectionWatcher CreateConnectionWatcher()
        {
            // Each call returns a new watcher; the caller owns it and must dispose it, since
            // IConnectionWatcher is IDisposable.
            return new ConnectionWatcher();
        }

        /// <summary>
        /// Factory method for creating new dialer object.
        /// </summary>
        /// <returns>Dialer</returns>
        public IDialer CreateDialer()
        {
            // Each call returns a new dialer, which the caller owns and must dispose.
            return new Dialer();
        }

        /// <summary>
        /// Create a connection catalog.
        /// </summary>
        /// <returns>Connection catalog.</returns>
        public IConnectionCatalog CreateConnectionCatalog()
        {
            // Each call returns a new catalog; nothing is cached between calls.
            return new ConnectionCatalog();
        }

        /// <summary>
        /// Create an entry catalog.
        /// </summary>
        /// <returns>Entry catalog.</returns>
        public IEntryCatalog CreateEntryCatalog()
        {
            // Entries go to a per-product phonebook under the user's temp path, for example
            // %TEMP%\<PrimaryCanonicalName>\rasphone.pbk, rather than to the default phonebook
            // chosen by a null path. Every call builds the same path, so all catalogs from one
            // factory share one file.
            return new EntryCatalog(Path.Combine(Path.GetTempPath(), _productInstance.PrimaryCanonicalName, "rasphone.pbk"));
        }

        private readonly IProductInstance _productInstance;
    }
}
