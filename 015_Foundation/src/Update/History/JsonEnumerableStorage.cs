/*
 * Persists a whole sequence as one JSON string under a single key, using the data container's
 * secure read and write. Each Save replaces everything stored under the key.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Foundation.Annotations;
using Foundation.Common.Data.Persistence;
using JetBrains.Annotations;
using NLog;
using Newtonsoft.Json;
using Logger = NLog.Logger;

namespace Foundation.Update.History
{
    internal class JsonEnumerableStorage<T> : IEnumerableStorage<T>
        where T : new()
    {
        [NotNull]
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [NotNull]
        private readonly IDataContainer _dataStorage;

        [NotNull]
        private readonly string _key;

        public JsonEnumerableStorage([NotNull] IDataContainer dataStorage, [NotNull] string key)
        {
            _dataStorage = Check.NotNull(dataStorage, nameof(dataStorage));
            _key = Check.NotEmpty(key, nameof(key));
        }

        [NotNull]
        [ItemNotNull]
        public IEnumerable<T> Load()
        {
            string serializedData;
            // A missing key gives an empty array. Malformed JSON is not caught here, so a
            // deserialization exception reaches the caller, which UpdateHistorian.Cache handles.
            return _dataStorage.TryReadSecure(_key, out serializedData)
                ? JsonConvert.DeserializeObject<IEnumerable<T>>(serializedData)
                : new T[0];
        }

        public void Save([CanBeNull] [ItemNotNull] IEnumerable<T> items)
        {
            // A null sequence is stored as an empty JSON array.
            var serializedData = JsonConvert.SerializeObject(items ?? Enumerable.Empty<T>());

            // A failed write is only logged as a warning; no exception is raised, so callers
            // cannot tell the data was not saved.
            if (!_dataStorage.TryWriteSecure(_key, serializedData))
            {
                Logger.Warn(CultureInfo.InvariantCulture, "Failed to update data container value with key '{0}'.", _key);
            }
        }
    }
}
