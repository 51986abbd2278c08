/*
 * Asynchronous store of event records that keeps them in bulk and retrieves them up to a count,
 * optionally filtered by a predicate, with cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Tracking.Distribution.Storage
{
    public interface IEventStorage
    {
        ValueTask<IEnumerable<EventRecord>> Retrieve(int count, CancellationToken token);

        ValueTask<IEnumerable<EventRecord>> Retrieve(Predicate<EventRecord> filter, int count,
            CancellationToken token);

        ValueTask Store(IEnumerable<EventRecord> records, CancellationToken token);
    }
}
