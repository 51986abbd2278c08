using System.IO;
using Foundation.Annotations;
using Foundation.Sdk;

namespace Foundation.Tracking
{
    /// <summary>
    /// Transient storage lives in the "tracking" folder under the common data root that the product
    /// may write to.
    /// </summary>
    public sealed class TransientStoragePathsProvider : ITransientStorageWriterPathProvider
    {
        private readonly IPathCatalog _pathCatalog;

        public TransientStoragePathsProvider([NotNull] IPathCatalog pathCatalog)
        {
            _pathCatalog = Check.NotNull(pathCatalog, nameof(pathCatalog));
        }

        public DirectoryInfo StoragePath
        {
            get
            {
                var root = _pathCatalog.WriteRootCommonDataPath;
                return string.IsNullOrEmpty(root) ? null : new DirectoryInfo(Path.Combine(root, "tracking"));
            }
        }
    }
}
