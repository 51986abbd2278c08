/*
 * Downloads an update into a part file in the system temp folder, named by version, and then
 * replaces the configured update file with it. A part file whose length already matches the
 * expected size is reused without a request. Download holds a one-slot semaphore, so only one
 * download runs at a time; a caller that cannot get it within 100 ms returns without downloading.
 * The config comes from a value provider created once in the constructor, and Download returns
 * early when its value is null. Dispose waits for the lock before disposing it, so a running
 * download finishes first.
 */
#region Using Directives

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Extensions;
using Foundation.FileSystemSecurity;
using Foundation.ServiceDiscovery.Update;
using Foundation.Update.Configuration;

#endregion

namespace Foundation.Update
{
    /// <summary>
    /// <para>Default implementation of <see cref="IUpdateFileDownloader"/></para>
    /// </summary>
    /// <inheritdoc cref="IUpdateFileDownloader"/>
    internal sealed class UpdateFileDownloader : IUpdateFileDownloader, IDisposable
    {
        /// <summary>
        /// Timeout applied to each update file request.
        /// </summary>
        private static readonly TimeSpan DefaultUpdateFileTimeout = TimeSpan.FromSeconds(30);
        private readonly SemaphoreSlim _downloadLock = new SemaphoreSlim(1, 1);
        private readonly IUpdateRequestFactory _updateRequestFactory;
        private readonly Common.Data.IValueProvider<UpdateConfig> _updateConfigProvider;

        public UpdateFileDownloader([NotNull] IUpdateRequestFactory updateRequestFactory, [NotNull] IUpdateConfigProvider updateConfigProvider)
        {
            _updateRequestFactory = Check.NotNull(updateRequestFactory, nameof(updateRequestFactory));
            Check.NotNull(updateConfigProvider, nameof(updateConfigProvider));
            // Value is read again on each call to Download and DeleteUpdateFile.
            _updateConfigProvider = updateConfigProvider.CreateValueProvider();
        }

        /// <summary>
        /// <para>Delete and copy the given update file to the destination</para>
        /// </summary>
        /// <param name="tempUpdateFile"></param>
        /// <param name="updateFilePath"></param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="IOException"/>
        private static void MoveToUpdateFolder([NotEmpty] string tempUpdateFile, [NotEmpty] string updateFilePath)
        {
            // Removes a deny-full-control rule for the current user and the read-only flag, so the
            // delete can succeed; a missing target is left untouched, and File.Delete does not
            // throw for it.
            new FileInfo(updateFilePath).EnsureCurrentUserFullAccessRights();
            File.Delete(updateFilePath);
            // File.Move throws if the destination exists, so the delete must come first; the move
            // consumes the part file.
            File.Move(tempUpdateFile, updateFilePath);
        }

        public void Dispose()
        {
            _downloadLock.Wait();
            _downloadLock.Dispose();
        }

        public async Task Download([NotNull] UpdateInfo updateInfo, CancellationToken cancellationToken)
        {
            Check.NotNull(updateInfo, nameof(updateInfo));
            // If another download holds the lock for more than 100 ms, this call returns silently;
            // a cancelled token throws OperationCanceledException instead.
            if (!await _downloadLock.WaitAsync(100, cancellationToken).ConfigureAwait(false))
            {
                return;
            }

            try
            {
                var updateConfig = _updateConfigProvider.Value;
                if (updateConfig == null)
                {
                    // With no config there is no destination path, so nothing is downloaded.
                    return;
                }
                var updateFile = await DownloadOrResumeUpdate(updateInfo, cancellationToken).ConfigureAwait(false);
                MoveToUpdateFolder(updateFile, updateConfig.UpdateFilePath);
            }
            finally
            {
                // Reached only after WaitAsync succeeded, because the early return above sits
                // outside this try.
                _downloadLock.Release();
            }
        }

        public void DeleteUpdateFile()
        {
            try
            {
                // Any failure is swallowed, including a null config value.
                File.Delete(_updateConfigProvider.Value.UpdateFilePath);
            }
            catch
            {
                // Ignored
            }
        }

        private async Task<string> DownloadOrResumeUpdate(UpdateInfo updateInfo, CancellationToken cancellationToken)
        {
            // The name depends only on the version, so a retry for the same version finds the same
            // part file.
            var downloadFileName = $"partupd_{updateInfo.Version}.part";
            var tempDirectory = Path.GetTempPath();
            if (string.IsNullOrEmpty(tempDirectory) || !Directory.Exists(tempDirectory))
            {
                throw new UpdateException(UpdateError.InvalidUpdateDirectory);
            }
            var tempUpdateFile = Path.Combine(tempDirectory, downloadFileName);
            var expectedSize = updateInfo.Size;

            // Check if update part already exists and if it is downloaded correctly,
            // if so -> return the path to the file so that we don't have to download,
            // and start the update again
            var partFileInfo = new FileInfo(tempUpdateFile);
            // A complete part file from an earlier run is reused; otherwise it is handed to
            // ResumeDownloadFile.
            if (partFileInfo.Exists && partFileInfo.Length == expectedSize)
            {
                return tempUpdateFile;
            }

            await _updateRequestFactory.Create(updateInfo.Uri)
                .WithTimeout(DefaultUpdateFileTimeout)
                .ResumeDownloadFile(tempUpdateFile, cancellationToken).ConfigureAwait(false);

            // Refresh is needed because FileInfo caches Exists and Length from its first read.
            partFileInfo.Refresh();
            if (partFileInfo.Exists && partFileInfo.Length == expectedSize)
            {
                return tempUpdateFile;
            }
            // A part file that is missing, shorter or longer than the expected size fails the
            // update.
            throw new UpdateException(UpdateError.InvalidUpdateFileSize);
        }
    }
}
