using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using Foundation.Annotations;
using Foundation.Tracking.Distribution.Storage;

namespace Foundation.Tracking.Distribution.Channel
{
    /// <summary>
    ///     Represents a limited count of batch records.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public sealed class LimitedRecordsBatch : IBatch
    {
        private readonly List<EventRecord> _batch;

        private readonly int _sizeLimit;

        /// <summary>
        /// A positive limit is enforced here, so CanAppend and AmountForAppend are never negative
        /// for a new batch.
        /// </summary>
        private LimitedRecordsBatch(int sizeLimit)
        {
            if (sizeLimit <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sizeLimit), sizeLimit, "Batch size must be greater than zero.");
            }

            _sizeLimit = sizeLimit;
            _batch = new List<EventRecord>();
        }

        /// <summary>
        ///     The number of event records in a current batch.
        /// </summary>
        public int Count => _batch.Count;

        /// <summary>
        ///     Indicates whether the batch is empty.
        /// </summary>
        public bool IsEmpty => _batch.Count == 0;

        /// <summary>
        ///     Indicates whether the batch will accept more event records.
        /// </summary>
        public bool CanAppend => _batch.Count < _sizeLimit;

        /// <summary>
        ///     The amount of records that can be added to a current batch.
        /// </summary>
        public int AmountForAppend => _sizeLimit - _batch.Count;

        /// <summary>
        ///     Appends event record to a current batch.
        /// </summary>
        /// <param name="record">Event record.</param>
        /// <returns>Indicates whether the event record has been added to the current batch.</returns>
        public bool TryAppend(EventRecord record)
        {
            Check.NotNull(record, nameof(record));
            if (!CanAppend)
            {
                return false;
            }

            _batch.Add(record);
            return true;
        }

        /// <summary>
        ///     Appends as much event records to the current batch as possible.
        /// </summary>
        /// <param name="records">Event record list.</param>
        /// <returns>Enumerable of event records that were not placed into the batch (or empty enumerable).</returns>
        public IReadOnlyList<EventRecord> AppendRange(IList<EventRecord> records)
        {
            Check.NotNull(records, nameof(records));
            if (!CanAppend)
            {
                // When the batch is already full, every input record is returned as not placed.
                return records.ToImmutableList();
            }

            var amount = AmountForAppend;
            _batch.AddRange(records.Take(amount));
            // When AmountForAppend is not zero, all records fit. Example: limit 5 with 2 stored
            // and 4 offered gives 3 placed and 1 returned.
            return AmountForAppend == 0 ? records.Skip(amount).ToImmutableList() : ImmutableList<EventRecord>.Empty;
        }

        /// <summary>
        ///     Retrieves a read-only batch handle.
        /// </summary>
        /// <returns>Read-only batch handle.</returns>
        public IReadOnlyList<EventRecord> AsReadOnly()
        {
            // Returns a copy, so later appends do not change earlier snapshots.
            return _batch.ToImmutableList();
        }

        /// <summary>
        ///     Performs an action on each event record.
        /// </summary>
        /// <param name="action">The <see cref="Action{EventRecord}" /> delegate to perform on each element of the list.</param>
        public void ForEach(Action<EventRecord> action)
        {
            _batch.ForEach(action);
        }

        /// <summary>
        ///     Creates a limited meta event batch.
        /// </summary>
        /// <param name="sizeLimit">Batch size count limit.</param>
        /// <returns>Event record batch.</returns>
        public static IBatch Create(int sizeLimit)
        {
            return CreateInternal(sizeLimit);
        }

        /// <summary>
        ///     Creates an enumerable of batches with a specific size limit out of an event record enumerable.
        /// </summary>
        /// <param name="records">Event records to be split into batches.</param>
        /// <param name="sizeLimit">Size limit of a batch.</param>
        /// <returns>Read-only event record batch list.</returns>
        public static IEnumerable<IBatch> CreateBatchList(IEnumerable<EventRecord> records, int sizeLimit)
        {
            // Arguments are checked on the first enumeration, because iterator methods run lazily.
            // The size limit is checked when the first batch is created.
            Check.NotNull(records, nameof(records));

            using (var eventRecordEnumerator = records.GetEnumerator())
            {
                // Every batch produced here is non-empty. Empty input produces no batches.
                while (TryCreateBatch(eventRecordEnumerator, sizeLimit, out var batch))
                {
                    yield return batch;
                }
            }
        }

        private static LimitedRecordsBatch CreateInternal(int sizeLimit)
        {
            return new LimitedRecordsBatch(sizeLimit);
        }

        private static bool TryCreateBatch(IEnumerator<EventRecord> records, int sizeLimit, out IBatch batch)
        {
            if (records.MoveNext())
            {
                batch = CreateInternal(sizeLimit);
                var e = records.Current;

                while (batch.CanAppend)
                {
                    // Stops before MoveNext once the batch is full, so no record is consumed past
                    // the limit and the next batch starts with the following one. Example: 7
                    // records with limit 3 give batches of 3, 3 and 1.
                    if (!batch.TryAppend(e) || !batch.CanAppend || !records.MoveNext())
                    {
                        break;
                    }

                    e = records.Current;
                }

                return true;
            }

            batch = null;
            return false;
        }
    }
}
