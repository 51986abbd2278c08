using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;

namespace Foundation.Tracking.Distribution.Storage
{
    /// <summary>
    ///     File event storage.
    /// </summary>
    public sealed class FileEventStorage : IEventStorage
    {
        private readonly Action<IEnumerable<EventRecord>> _discardSink;
        private readonly IEventRecordSerializationStrategy _serializationStrategy;

        /// <summary>
        ///     Initializes a new instance of the <see cref="FileEventStorage" /> class.
        /// </summary>
        /// <param name="serializationStrategy">Event serialization strategy.</param>
        /// <param name="fileName">Storage file name.</param>
        public FileEventStorage(IEventRecordSerializationStrategy serializationStrategy, string fileName)
            : this(serializationStrategy, fileName, null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FileEventStorage" /> class.
        /// </summary>
        /// <param name="serializationStrategy">Event serialization strategy.</param>
        /// <param name="fileName">Storage file name.</param>
        /// <param name="discardSink">Event discarding erasure processor.</param>
        public FileEventStorage(IEventRecordSerializationStrategy serializationStrategy, string fileName, Action<IEnumerable<EventRecord>> discardSink)
        {
            // The file name is checked before the strategy. An empty name throws before the null
            // check of the strategy.
            Check.NotEmpty(fileName, nameof(fileName));
            _serializationStrategy = Check.NotNull(serializationStrategy, nameof(serializationStrategy));
            _discardSink = discardSink;

            // reset event file
            Task.Run(async () => { await _serializationStrategy.Initialize(truncate => OpenStorageStream(fileName, truncate)).ConfigureAwait(false); });
        }

        #region implemented interfaces

        /// <summary>
        ///     Retrieves a specific number of event records.
        /// </summary>
        /// <param name="count">Number of event records to retrieve.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Enumerable of event records.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="count"/> must be greater than or equal to 0.</exception>
        /// <exception cref="System.OperationCanceledException">Operation was cancelled.</exception>
        public ValueTask<IEnumerable<EventRecord>> Retrieve(int count, CancellationToken token)
        {
            return Retrieve(null, count, token);
        }

        /// <summary>
        ///     Retrieves event records.
        /// </summary>
        /// <param name="filter">Event record filter.</param>
        /// <param name="count">Number of event records to look through.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Enumerable of event records.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="count"/> must be greater than or equal to 0.</exception>
        /// <exception cref="System.OperationCanceledException">Operation was cancelled.</exception>
        public ValueTask<IEnumerable<EventRecord>> Retrieve(Predicate<EventRecord> filter, int count, CancellationToken token)
        {
            // Same range check as the strategy. It is repeated so the caller gets the exception at
            // once, before any await.
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), count, "Value must be greater than or equal to 0.");
            }

            return _serializationStrategy.Retrieve(filter, count, token);
        }

        /// <summary>
        ///     Stores event records.
        /// </summary>
        /// <param name="records">New event records.</param>
        /// <param name="token">Cancellation token.</param>
        public async ValueTask Store(IEnumerable<EventRecord> records, CancellationToken token)
        {
            Check.NotNull(records, nameof(records));
            var discarded = await _serializationStrategy.Store(records, token).ConfigureAwait(false);
            // Receives only records dropped because of capacity. The sink is called even when the
            // list is empty.
            _discardSink?.Invoke(discarded);
        }

        #endregion

        private static FileStream OpenStorageStream(string path, bool truncate)
        {
            var mode = truncate ? FileMode.Create : FileMode.OpenOrCreate;
            // FileShare.Read lets other processes read the file but not write it while it is open.
            // FileOptions.Asynchronous matches the async reads and writes of the strategy.
            return new FileStream(path, mode, FileAccess.ReadWrite, FileShare.Read, 64 * 1024, FileOptions.Asynchronous);
        }
    }
}
