/*
 * Polls for new updates, downloads and validates the update file, records attempts in history, and
 * later validates and runs the saved update. Start launches RunCheckPolling, which waits the
 * configured interval and then calls CheckForUpdate, in a loop. A check discovers update info and
 * rejects old versions, guard failures and versions that already failed validation. It then
 * downloads with retries, validates, saves the info and raises UpdateFileReady. IsUpdateReady and
 * RunUpdate work only from the update info saved in history. Two semaphores keep Start calls, and
 * CheckForUpdate calls, from overlapping.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Update;
using Foundation.Update.Configuration;
using Foundation.Update.History;
using Foundation.Update.Validation;
using JetBrains.Annotations;
using NLog;
using NLog.Fluent;
using Foundation.Common.Data;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Extensions;
using Foundation.Common.Interop;

namespace Foundation.Update
{
    #region Class - Updater

    internal sealed class Updater : IUpdater, IDisposable
    {
        #region Public Events

        /// <summary>
        /// Raised after a file has been downloaded and validated and its info saved, so handlers
        /// can call IsUpdateReady and RunUpdate at once.
        /// </summary>
        public event EventHandler UpdateFileReady;

        #endregion

        #region Fields - Private

        private readonly IUpdateHistorian _updateHistorian;
        private readonly IServiceConfigurationDiscoverer<UpdateInfo> _infoDiscoverer;
        private readonly IUpdateFileDownloader _updateFileDownloader;
        private readonly IUpdateValidator _updateValidator;
        private readonly IUpdateFileExecutor _updateFileExecutor;
        private readonly IValueProvider<UpdateConfig> _updateConfigProvider;
        private readonly IUpdateGuard _updateGuard;
        /// <summary>
        /// Taken with a zero timeout: a second concurrent check returns AlreadyChecking instead of
        /// waiting.
        /// </summary>
        private readonly SemaphoreSlim _checkLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Serialises Start and the replacement of _cancellation; Dispose takes it too.
        /// </summary>
        private readonly SemaphoreSlim _updateLock = new SemaphoreSlim(1, 1);
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// new Version() is 0.0; it is recorded as the update version when RunUpdate fails.
        /// </summary>
        private static readonly Version DefaultVersion = new Version();

        /// <summary>
        /// Token source of the current polling loop; Start cancels and replaces it, and Dispose
        /// cancels it.
        /// </summary>
        private CancellationTokenSource _cancellation;

        #endregion

        #region Constructor

        public Updater(IUpdateConfigProvider updateConfigProvider,
                       IUpdateHistorian updateHistorian,
                       IServiceConfigurationDiscoverer<UpdateInfo> infoDiscoverer,
                       IUpdateFileDownloader updateFileDownloader,
                       IUpdateValidator updateValidator,
                       IUpdateFileExecutor updateFileExecutor,
                       IUpdateGuard updateGuard)
        {
            Check.NotNull(updateConfigProvider, nameof(updateConfigProvider));

            _updateHistorian = Check.NotNull(updateHistorian, nameof(updateHistorian));
            _infoDiscoverer = Check.NotNull(infoDiscoverer, nameof(infoDiscoverer));
            _updateFileDownloader = Check.NotNull(updateFileDownloader, nameof(updateFileDownloader));
            _updateValidator = Check.NotNull(updateValidator, nameof(updateValidator));
            _updateFileExecutor = Check.NotNull(updateFileExecutor, nameof(updateFileExecutor));
            _updateGuard = Check.NotNull(updateGuard, nameof(updateGuard));

            // Each method reads .Value at its own start rather than keeping a configuration
            // object.
            _updateConfigProvider = updateConfigProvider.CreateValueProvider();

            Logger.Trace("Updater created.");
        }

        #endregion

        #region Methods - Private

        private static async Task LongDelay(TimeSpan delay, CancellationToken token)
        {
            // Task.Delay takes at most int.MaxValue milliseconds, so longer delays are split. For
            // example, 30 days = 2,592,000,000 ms waits 2,147,483,647 ms and then 444,516,353 ms.
            // A zero or negative delay returns at once without checking the token.
            long longDelay = (long)delay.TotalMilliseconds;
            while (longDelay > 0)
            {
                token.ThrowIfCancellationRequested();

                int cDelay = longDelay > int.MaxValue ? int.MaxValue : (int)longDelay;
                await Task.Delay(cDelay, token);
                longDelay -= cDelay;
            }
        }

        private static void TraceUpdateAttempt(UpdateAttempt updateAttempt)
        {
            LogBuilder builder = Logger.Trace()
                                       .Message("Last update attempt:");
            // Null when no attempt is recorded; then only the message is written.
            if (updateAttempt != null)
            {
                builder.Property(nameof(UpdateAttempt.OldVersion), updateAttempt.OldVersion)
                       .Property(nameof(UpdateAttempt.UpdateVersion), updateAttempt.UpdateVersion)
                       .Property(nameof(UpdateAttempt.LastError), updateAttempt.LastError);
            }

            builder.Write();
        }

        private static UpdateError GetUpdateError(Exception exception)
        {
            UpdateException updateException = exception as UpdateException;
            // Any exception that is not an UpdateException is recorded as UpdateError.Unknown.
            return updateException == null ? UpdateError.Unknown : updateException.Error;
        }

        private static async Task RunCheckPolling(Updater updater, TimeSpan interval, bool once, CancellationToken token)
        {
            Logger.Trace("Updater started with interval {0} to run {1}.", interval, once ? "once" : "periodically");

            // The delay comes before each check, so the first check happens one interval after
            // Start; with once set, exactly one delay and check run. Failures and cancellations
            // are logged, and the loop goes on until the token is cancelled.
            do
            {
                try
                {
                    await LongDelay(interval, token)
                        .ConfigureAwait(false);

                    CheckUpdateResult result = await updater.CheckForUpdate(token);

                    Logger.Trace("UpdateTimer: {0}", result);
                }
                catch (OperationCanceledException)
                {
                    Logger.Trace("UpdateTimer: check canceled.");
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "UpdateTimer: check failed.");
                }
            }
            while (!once && !token.IsCancellationRequested);
        }

        #endregion

        #region Methods - Public

        public void Dispose()
        {
            try
            {
                // Waits for a Start in progress so the token source is not replaced during
                // disposal. It then waits for a running check before disposing the check lock.
                _updateLock.Wait();

                if (_cancellation != null)
                {
                    _cancellation.Cancel();
                    _cancellation.Dispose();
                }

                _updateLock.Dispose();

                _checkLock.Wait();
                _checkLock.Dispose();
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{0}: Unhadled exception", nameof(Dispose));
            }
        }

        public async Task Start(bool once)
        {
            // With a zero timeout, a Start that arrives while another is running returns
            // immediately and does nothing.
            if (!await _updateLock.WaitAsync(0))
            {
                return;
            }

            try
            {
                UpdateConfig config = _updateConfigProvider.Value;
                // Without a configuration nothing is started, and any previous loop keeps running.
                if (config == null)
                {
                    return;
                }

                // Cancelling the previous token ends that loop's delay, so only one polling loop
                // remains after each Start.
                if (_cancellation != null)
                {
                    _cancellation.Cancel();
                    _cancellation.Dispose();
                }

                _cancellation = new CancellationTokenSource();
                // Not awaited: the loop keeps running after the lock is released and Start
                // returns.
                RunCheckPolling(this, config.UpdateInterval, once, _cancellation.Token);
            }
            finally
            {
                _updateLock.Release();
            }
        }

        public async Task<bool> IsUpdateReady()
        {
            UpdateConfig updateConfig = _updateConfigProvider.Value;
            Logger.Trace("Check update ready with config: {0}", updateConfig);

            try
            {
                UpdateInfo updateInfo;
                // Ready only when history holds update info newer than the current version and the
                // file still passes every validation. Any failure is logged and gives false, and
                // history and file are left as they are.
                if (!TryGetExistingUpdateInfo(updateConfig, out updateInfo))
                {
                    throw new UpdateException(UpdateError.NoUpdateInfo);
                }

                await _updateValidator.Validate(updateInfo);
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, nameof(IsUpdateReady));
            }

            return false;
        }

        public async Task RunUpdate()
        {
            try
            {
                UpdateConfig updateConfig = _updateConfigProvider.Value;
                UpdateInfo updateInfo;
                if (!TryGetExistingUpdateInfo(updateConfig, out updateInfo))
                {
                    throw new UpdateException(UpdateError.NoUpdateInfo);
                }

                await _updateValidator.Validate(updateInfo);
                _updateFileExecutor.RunUpdate(updateConfig.UpdateFilePath, true);
            }
            catch (Exception exception)
            {
                // The failure is recorded with version 0.0, the saved info and the file are
                // removed, and the exception reaches the caller.
                AddUpdateAttemptToHistory(DefaultVersion, exception);
                CleanupFailedDownload();
                throw;
            }
        }

        #endregion

        #region Methods - Internal

        internal async Task<CheckUpdateResult> CheckForUpdate(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Throws if the token is cancelled; otherwise a lock that is already held means
            // another check is in progress.
            bool lockAcquired = await _checkLock.WaitAsync(0, cancellationToken).ConfigureAwait(false);
            if (!lockAcquired)
            {
                return CheckUpdateResult.AlreadyChecking;
            }

            UpdateInfo updateInfo = null;
            try
            {
                Logger.Trace("Checking update.");

                updateInfo = await _infoDiscoverer.QueryConfigurationAsync(cancellationToken).ConfigureAwait(false);
                if (updateInfo == UpdateInfo.Default)
                {
                    Logger.Trace("No update info.");
                    return CheckUpdateResult.NoUpdateInfo;
                }

                Version oldVersion = _updateConfigProvider.Value.CurrentVersion;
                // Only strictly newer versions go on; an equal version counts as old.
                if (updateInfo.Version <= oldVersion)
                {
                    Logger.Trace("Update is old: {0} <= {1}.", updateInfo.Version, oldVersion);
                    return CheckUpdateResult.UpdateIsOld;
                }

                if (!_updateGuard.Check(updateInfo))
                {
                    Logger.Trace("Update guard check did not pass.");
                    return CheckUpdateResult.UpdateGuardApplied;
                }

                UpdateAttempt updateAttempt = _updateHistorian.GetLastUpdateAttempt();
                TraceUpdateAttempt(updateAttempt);
                // Skips a version that already failed validation from the same current version, so
                // a bad file is not downloaded again on every poll.
                if (IsInvalidUpdateFile(updateAttempt, updateInfo))
                {
                    return CheckUpdateResult.InvalidUpdateFile;
                }

                await DownloadUpdateFile(updateInfo, cancellationToken)
                    .ConfigureAwait(false);

                await _updateValidator.Validate(updateInfo)
                                      .ConfigureAwait(false);

                // Saved before the event is raised, so IsUpdateReady and RunUpdate, called from
                // handlers, find it through TryGetExistingUpdateInfo.
                _updateHistorian.SaveUpdateInfo(updateInfo);
                AddUpdateAttemptToHistory(updateInfo, UpdateError.None);
                UpdateFileReady.SafeInvoke(this, EventArgs.Empty);
                return CheckUpdateResult.UpdateFileReady;
            }
            catch (UpdateValidationException exception)
            {
                // Only validation failures are recorded and cleaned up here. Download failures
                // were recorded in DownloadUpdateFile, and other exceptions propagate without
                // cleanup.
                AddUpdateAttemptToHistory(updateInfo, exception);
                CleanupFailedDownload();
                throw;
            }
            finally
            {
                // Runs on every path, including the early returns.
                _checkLock.Release();
            }
        }

        private void CleanupFailedDownload()
        {
            _updateHistorian.ClearUpdateInfos();
            _updateFileDownloader.DeleteUpdateFile();
        }

        private bool IsInvalidUpdateFile(UpdateAttempt updateAttempt, UpdateInfo updateInfo)
        {
            if (updateAttempt == null)
            {
                return false;
            }

            // Example: current 1.0, with a last attempt to reach 1.1 that ended in a validation
            // error. A new check for 1.1 from 1.0 is rejected, but 1.2, or 1.1 after the current
            // version changes, goes ahead.
            return updateAttempt.OldVersion == _updateConfigProvider.Value.CurrentVersion &&
                   updateAttempt.UpdateVersion == updateInfo.Version &&
                   updateAttempt.LastError >= UpdateError.UpdateValidationErrorBegin;
        }

        private async Task DownloadUpdateFile(UpdateInfo updateInfo, CancellationToken cancellationToken)
        {
            int attempt = 0;
            UpdateConfig updateConfig = _updateConfigProvider.Value;
            int maxDownloadUpdateTries = updateConfig.MaxDownloadUpdateTries;
            // With MaxDownloadUpdateTries = 3 the tries are numbered 1, 2 and 3, and the third
            // failure is rethrown. A value of 0 or less skips the loop, and the method returns
            // without downloading.
            while (attempt++ < maxDownloadUpdateTries)
            {
                try
                {
                    Logger.Trace("Try download file '{0}' attempt {1} of {2}",
                        updateInfo, attempt, maxDownloadUpdateTries);

                    await _updateFileDownloader.Download(updateInfo, cancellationToken)
                        .ConfigureAwait(false);

                    Logger.Trace("Update file is downloaded.");

                    // got update file --> exit.
                    return;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation propagates at once, without recording an attempt or retrying.
                    throw;
                }
                catch (Exception e)
                {
                    // Every failed try is recorded before deciding whether to retry.
                    AddUpdateAttemptToHistory(updateInfo, e);
                    if (attempt >= maxDownloadUpdateTries)
                    {
                        throw;
                    }
                }

                // Reached only after a failed try that will be retried; the pause also ends early
                // on cancellation.
                await Task.Delay(updateConfig.PauseBetweenTries, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        private void AddUpdateAttemptToHistory(Version updateVersion, Exception exception)
        {
            UpdateError errorCode = GetUpdateError(exception);
            AddUpdateAttemptToHistory(updateVersion, errorCode, null);
        }

        private void AddUpdateAttemptToHistory(UpdateInfo updateInfo, Exception exception)
        {
            UpdateError errorCode = GetUpdateError(exception);
            AddUpdateAttemptToHistory(updateInfo.Version, errorCode, null);
        }

        private void AddUpdateAttemptToHistory(UpdateInfo updateInfo, UpdateError errorCode)
        {
            AddUpdateAttemptToHistory(updateInfo.Version, errorCode, updateInfo.Uri);
        }

        /// <summary>
        /// OldVersion always comes from the current configuration. Only the overload with
        /// UpdateError passes a URI; the exception overloads store null.
        /// </summary>
        private void AddUpdateAttemptToHistory(Version updateVersion, UpdateError errorCode, Uri url)
        {
            UpdateAttempt lastAttempt = _updateHistorian.GetLastUpdateAttempt();

            // AttemptNo is copied unchanged from the previous attempt, or set to 2 when no attempt
            // exists.
            var updateAttempt = new UpdateAttempt
            {
                AttemptNo = lastAttempt?.AttemptNo ?? 2,
                LastError = errorCode,
                UpdateUrl = url,
                OldVersion = _updateConfigProvider.Value.CurrentVersion,
                UpdateVersion = updateVersion,
                AttemptTime = DateTime.UtcNow
            };

            _updateHistorian.SaveUpdateAttempt(updateAttempt);
        }

        private bool TryGetExistingUpdateInfo(UpdateConfig updateConfig, out UpdateInfo updateInfo)
        {
            updateInfo = null;

            UpdateInfo lastUpdateInfo = _updateHistorian.GetLastUpdateInfo();
            // Example: current 2.1.0 with saved 2.2.0 gives true. Saved 2.1.0, or saved info
            // without a version, gives false with updateInfo null.
            if (lastUpdateInfo != default(UpdateInfo) && lastUpdateInfo.Version != default(Version) &&
                updateConfig.CurrentVersion < lastUpdateInfo.Version)
            {
                updateInfo = lastUpdateInfo;
            }

            return updateInfo != default(UpdateInfo);
        }

        #endregion
    }

    #endregion
}
