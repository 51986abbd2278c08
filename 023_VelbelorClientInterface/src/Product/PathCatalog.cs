/*
 * Computes the product's machine-wide data folder from the OS common application data location and
 * the product's primary canonical name, then derives a write root from it; both paths are fixed
 * once the constructor finishes.
 */
using System;
using System.IO;
using Velbelor.Client.Interface.Infrastructure;
using Foundation.Sdk;

namespace Velbelor.Client.Interface.Product
{
    internal sealed class PathCatalog : IPathCatalog
    {
        private readonly string applicationCommonDataPath;
        private readonly string writeRootCommonDataPath;

        public PathCatalog(IStaticProductInfo productInfo)
        {
            Guard.NotNull(productInfo, "");
            // Example: CommonApplicationData at C:\ProgramData with canonical name App gives
            // C:\ProgramData\App.
            applicationCommonDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), productInfo.PrimaryCanonicalName);
            // Reads the property, so it must stay after the assignment above that fills its field.
            writeRootCommonDataPath = Path.Combine(ApplicationCommonDataPath, "");
        }

        public string ApplicationCommonDataPath
        {
            get { return applicationCommonDataPath; }
        }

        public string WriteRootCommonDataPath
        {
            get { return writeRootCommonDataPath; }
        }
    }
}
