/*
 * Reports whether the first-run and first-run-after-update markers exist, then deletes both marker
 * files the first time the VPN becomes connected. Each check looks first at the "firstrun" debug
 * quirk entry with the same name. Only when that entry has no value does it check for a file in
 * the config folder under the common application data path. Errors are logged and reported but
 * never thrown, and a failed check reads as false.
 */
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Debugging;
using Foundation.Common.Diagnostics;
using JetBrains.Annotations;
using NLog;
using System;
using System.Globalization;
using System.IO;
using Vpn.Client.Services.Connection;

namespace Vpn.Client.Services.FirstRun
{
    internal sealed class FirstRunService : IFirstRunService, IDisposable
    {
        private const string FirstRunEntryName = "firstrun";
        private const string FirstRunUpdateEntryName = "firstrun_update";

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Quirk entries named like the marker files. A non-null value overrides the file check.
        /// </summary>
        private static readonly QuirkContainer DebugConfiguration = Quirks.Instance["firstrun"];

        private readonly IConnectionService _connectionService;
        private readonly Foundation.Sdk.IPathCatalog _pathCatalog;

        /// <summary>
        /// Makes the deletion run at most once for each instance.
        /// </summary>
        private bool _cleared;

        public FirstRunService([NotNull] IConnectionService connectionService,
                               [NotNull] Foundation.Sdk.IPathCatalog pathCatalog)
        {
            Check.NotNull(connectionService, nameof(connectionService));
            Check.NotNull(pathCatalog, nameof(pathCatalog));

            _connectionService = connectionService;
            _pathCatalog = pathCatalog;
            _connectionService.StateChanged += HandleStateChanged;
        }

        /// <summary>
        /// Each read checks the quirk and the file system again; there is no caching. After Clear,
        /// the marker files are gone, so later reads are false unless a quirk says otherwise.
        /// </summary>
        public bool FirstRun => Exists(FirstRunEntryName);

        public bool FirstRunAfterUpdate => Exists(FirstRunUpdateEntryName);

        public void Dispose()
        {
            _connectionService.StateChanged -= HandleStateChanged;
        }

        private bool Exists(string entry)
        {
            try
            {
                IValueProvider<bool?> configEntry = DebugConfiguration.Get<bool?>(entry);
                // For example, a quirk value of false returns false even if the marker file is
                // present.
                if (configEntry.Value.HasValue)
                    return configEntry.Value.Value;
                // If GetConfigDirectory fell back to an empty string, Path.Combine returns the
                // bare entry name, and File.Exists resolves it against the current directory.
                string filePath = Path.Combine(GetConfigDirectory(), entry);
                return File.Exists(filePath);
            }
            catch (Exception e)
            {
                Logger.Error(e, CultureInfo.InvariantCulture, "Failed to check whether config entry '{0}' exists.", entry);
                ExceptionPolicy.ReportException(e);
                return false;
            }
        }

        private void Clear()
        {
            // Each file has its own try block, so a failure on the first entry does not stop the
            // second from being deleted.
            foreach (string entry in new[] { FirstRunEntryName, FirstRunUpdateEntryName })
            {
                try
                {
                    string firstRunFilePath = Path.Combine(GetConfigDirectory(), entry);
                    if (File.Exists(firstRunFilePath))
                        File.Delete(firstRunFilePath);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Failed to delete the file: '{0}'", entry);
                }
            }
        }

        private string GetConfigDirectory()
        {
            try
            {
                return Path.Combine(_pathCatalog.ApplicationCommonDataPath, "config");
            }
            catch (Exception e)
            {
                // NOTE: Catching explicit exception 'Exception' here, because we need to have a failsafe server side firstrun
                // markers handling. If this call raise exception it does not fit in business logic, and we need just to handle it,
                // and allow application to continue running.
                Logger.Error(e, "Failed to get config directory path.");
                ExceptionPolicy.ReportException(e);
                // The empty string lets callers continue without an exception.
                return string.Empty;
            }
        }

        private void HandleStateChanged(object sender, ValueEventArgs<ConnectionState> e)
        {
            // States other than Connected are ignored; only the first Connected state after
            // construction triggers Clear.
            if (_cleared || e.Value != ConnectionState.Connected)
                return;

            Clear();
            // Set even when Clear logged a failure, so a failed deletion is not retried on a later
            // connection.
            _cleared = true;
        }
    }
}
