/*
 * Persists event records to streams and reads them back. The strategy receives a stream factory at
 * initialization. It then stores records in bulk and retrieves them up to a count, optionally
 * through a predicate. Every operation here accepts cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Tracking.Distribution.Storage
{
    public interface IEventRecordSerializationStrategy
    {
        /// <summary>
        /// The factory maps a bool to a Stream, and what the bool selects is up to each
        /// implementation.
        /// </summary>
        ValueTask Initialize(Func<bool, Stream> streamFactory);

        ValueTask<IEnumerable<EventRecord>> Retrieve(int count, CancellationToken token);

        ValueTask<IEnumerable<EventRecord>> Retrieve(Predicate<EventRecord> filter, int count,
            CancellationToken token);

        /// <summary>
        /// Unlike IEventStorage.Store, this returns a sequence of records as well.
        /// </summary>
        ValueTask<IEnumerable<EventRecord>> Store(IEnumerable<EventRecord> records, CancellationToken token);
    }
}
