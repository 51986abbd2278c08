using System.IO;
using Foundation.Annotations;
using Foundation.Sdk;

namespace Foundation.Vpn.Hydra
{
    /// <summary>
    /// The engine's tools sit in the x86 and x64 folders beside the product's executable; its
    /// isolated storage folders under the product's writable common data folder.
    /// </summary>
    internal sealed class ExtProcConfiguration : IExtProcConfiguration
    {
        private readonly IPathCatalog _pathCatalog;

        public ExtProcConfiguration([NotNull] IProductInstance productInstance, [NotNull] IPathCatalog pathCatalog)
        {
            Check.NotNull(productInstance, nameof(productInstance));
            _pathCatalog = Check.NotNull(pathCatalog, nameof(pathCatalog));

            var directory = Path.GetDirectoryName(productInstance.FullImageName) ?? string.Empty;
            Tools32Directory = Path.Combine(directory, "x86");
            Tools64Directory = Path.Combine(directory, "x64");
        }

        public string Tools32Directory { get; }

        public string Tools64Directory { get; }

        public string GetOrCreateIsolatedStorageDirectory(string key)
        {
            Check.NotEmpty(key, nameof(key));

            return Directory.CreateDirectory(Path.Combine(_pathCatalog.WriteRootCommonDataPath, key)).FullName;
        }
    }
}
