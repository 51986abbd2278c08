/*
 * Computes where the update file lives. It reads the directory from the system data container
 * under "update_dir"; if that key is missing, it logs an error and falls back to an "update"
 * folder under the common writable data root. Before returning, it makes sure the directory exists
 * and is accessible to the current user. It then appends the given file name, or "update.upd" when
 * none is given.
 */
using System.Globalization;
using System.IO;
using Foundation.Annotations;
using Foundation.Common.Data.Persistence;
using Foundation.FileSystemSecurity;
using Foundation.Sdk;
using JetBrains.Annotations;
using NLog;
using Logger = NLog.Logger;

namespace Foundation.Update.Configuration
{
    internal sealed class UpdatePathProvider : IUpdatePathProvider
    {
        [NotNull]
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string UpdateDirKey = "update_dir";
        private const string UpdateDirName = "update";
        private const string DefaultFileName = "update.upd";

        [NotNull]
        private readonly IDataContainer _dataStorage;

        [NotNull]
        private readonly IPathCatalog _pathCatalog;

        public UpdatePathProvider(
            [NotNull] IDataContainerCatalog containerCatalog,
            [NotNull] IPathCatalog pathCatalog)
        {
            Check.NotNull(containerCatalog, nameof(containerCatalog));
            Check.NotNull(pathCatalog, nameof(pathCatalog));
            _pathCatalog = pathCatalog;
            _dataStorage = containerCatalog.SystemDataContainer;
        }

        [NotNull]
        public string GetUpdatePath([CanBeNull] string updateFilename)
        {
            string updateDirPath;
            // On a failed read, the fallback path is used instead, so the method still returns a
            // usable path.
            if (!_dataStorage.TryRead(UpdateDirKey, out updateDirPath))
            {
                Logger.Error(CultureInfo.InvariantCulture, "'{0}' registry key is missing.", UpdateDirKey);
                updateDirPath = Path.Combine(_pathCatalog.WriteRootCommonDataPath, UpdateDirName);
            }

            // Runs on every call, so a directory deleted between calls is created again.
            EnsureDirectoryExist(updateDirPath);

            return Path.Combine(updateDirPath, updateFilename ?? DefaultFileName);
        }

        /// <summary>
        /// If no directory exists at the path, a file occupying that path is granted full access
        /// rights and deleted, so that Create can succeed. An existing directory only has its
        /// access rights set.
        /// </summary>
        private static void EnsureDirectoryExist([NotNull] string path)
        {
            var directoryInfo = new DirectoryInfo(path);
            if (!directoryInfo.Exists)
            {
                var fileInfo = new FileInfo(path);

                if (fileInfo.Exists)
                {
                    fileInfo.EnsureCurrentUserFullAccessRights();
                    fileInfo.Delete();
                }

                directoryInfo.Create();

                // A directory that was just created returns here, without the access-rights step.
                return;
            }

            directoryInfo.EnsureCurrentUserFullAccessRights();
        }
    }
}
