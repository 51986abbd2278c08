/*
 * Keeps update infos and update attempts in immutable in-memory lists that mirror two JSON
 * entries, "update_cfg" and "update_history". Both lists are loaded once in the constructor. Every
 * change builds a new list, assigns it to the cache, and rewrites the whole stored list. The
 * attempt history is trimmed to a limit that follows AttemptsToKeep from configuration change
 * events. Dispose unsubscribes from those events.
 */
using System;
using JetBrains.Annotations;
using NLog;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data.Persistence;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Update;
using Logger = NLog.Logger;

namespace Foundation.Update.History
{
    internal sealed class UpdateHistorian : IUpdateHistorian, IDisposable
    {
        [NotNull]
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [NotNull]
        private readonly IServiceConfigurationDiscoverer<UpdateAppConfiguration> _updateAppConfigurationDiscoverer;

        [NotNull]
        private readonly IEnumerableStorage<UpdateInfo> _updateInfoStorage;

        [NotNull]
        private readonly IEnumerableStorage<UpdateAttempt> _updateAttemptStorage;

        /// <summary>
        /// The default limit until the first configuration change arrives.
        /// </summary>
        private int _attemptsToKeep = UpdateAppConfiguration.Default.AttemptsToKeep;
        
        /// <summary>
        /// The cached lists are replaced, never modified, so a reader always sees a complete list.
        /// </summary>
        private ImmutableList<UpdateInfo> _cachedUpdateInfos = ImmutableList<UpdateInfo>.Empty;

        private ImmutableList<UpdateAttempt> _cachedUpdateAttempts = ImmutableList<UpdateAttempt>.Empty;

        public UpdateHistorian(
            [NotNull] IDataContainer dataStorage,
            [NotNull] IServiceConfigurationDiscoverer<UpdateAppConfiguration> updateAppConfigurationDiscoverer)
        {
            Check.NotNull(dataStorage, nameof(dataStorage));
            Check.NotNull(updateAppConfigurationDiscoverer, nameof(updateAppConfigurationDiscoverer));

            _updateAppConfigurationDiscoverer = updateAppConfigurationDiscoverer;
            _updateAttemptStorage = new JsonEnumerableStorage<UpdateAttempt>(dataStorage, "update_history");
            _updateInfoStorage = new JsonEnumerableStorage<UpdateInfo>(dataStorage, "update_cfg");

            // The subscription is made before the initial load, so a limit change raised during
            // loading is not missed.
            _updateAppConfigurationDiscoverer.ConfigurationChanged += HandleUpdateAppConfigurationUpdated;

            // Loads both lists; a load failure leaves the affected list empty instead of failing
            // construction.
            Cache();
        }

        public void Dispose()
        {
            _updateAppConfigurationDiscoverer.ConfigurationChanged -= HandleUpdateAppConfigurationUpdated;
        }

        public void ClearUpdateInfos()
        {
            // Clears the cache, then writes an empty list to storage.
            _cachedUpdateInfos = _cachedUpdateInfos.Clear();
            SaveUpdateInfos();
        }

        public void SaveUpdateInfo([NotNull] UpdateInfo updateInfo)
        {
            Check.NotNull(updateInfo, nameof(updateInfo));
            // Replaces the whole list with this single item, so only the newest info is kept and
            // GetLastUpdateInfo returns it.
            _cachedUpdateInfos = ImmutableList.Create(updateInfo);
            SaveUpdateInfos();
        }

        public void SaveUpdateAttempt([NotNull] UpdateAttempt updateAttempt)
        {
            Check.NotNull(updateAttempt, nameof(updateAttempt));

            var updateAttempts = _cachedUpdateAttempts.Add(updateAttempt);
            // CompareExchange with 0 and 0 is used as an atomic read of the limit, which the event
            // handler may write from another thread.
            var attemptsToKeep = Interlocked.CompareExchange(ref _attemptsToKeep, 0, 0);

            // Drops the oldest entries from the front. For example, with a limit of 3 and 3 cached
            // attempts, adding one gives 4 and RemoveRange(0, 1) removes the oldest. With a limit
            // of 0, the new attempt itself is removed and an empty list is saved.
            if (updateAttempts.Count > attemptsToKeep)
            {
                updateAttempts = updateAttempts.RemoveRange(0, updateAttempts.Count - attemptsToKeep);
            }

            _cachedUpdateAttempts = updateAttempts;
            SaveUpdateAttempts();
        }

        [CanBeNull]
        public UpdateInfo GetLastUpdateInfo()
        {
            // Returns null when the list is empty.
            return _cachedUpdateInfos.LastOrDefault();
        }

        [CanBeNull]
        public UpdateAttempt GetLastUpdateAttempt()
        {
            return _cachedUpdateAttempts.LastOrDefault();
        }

        private void HandleUpdateAppConfigurationUpdated(object sender, ValueEventArgs<UpdateAppConfiguration> args)
        {
            var attemptsToKeep = args.Value.AttemptsToKeep;
            // Stores the new limit atomically; it applies from the next SaveUpdateAttempt, and
            // attempts already stored are not trimmed until then.
            Interlocked.Exchange(ref _attemptsToKeep, attemptsToKeep);
        }

        private void SaveUpdateInfos()
        {
            // Writes the whole current list, replacing whatever was stored under the key.
            _updateInfoStorage.Save(_cachedUpdateInfos);
        }

        private void SaveUpdateAttempts()
        {
            _updateAttemptStorage.Save(_cachedUpdateAttempts);
        }

        private void Cache()
        {
            try
            {
                _cachedUpdateInfos = _updateInfoStorage.Load().ToImmutableList();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to load update infos.");
                // Resets the cache to an empty list after a load failure.
                _cachedUpdateInfos = _cachedUpdateInfos.Clear();
            }

            try
            {
                _cachedUpdateAttempts = _updateAttemptStorage.Load().ToImmutableList();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to load update attempts.");
                _cachedUpdateAttempts = _cachedUpdateAttempts.Clear();
            }
        }
    }
}
