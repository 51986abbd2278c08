/*
 * A batch of event records that can be appended to one at a time or in bulk, read as a read-only
 * list, or walked with a callback. It also reports whether it is empty and whether and how much it
 * can take.
 */
using Foundation.Tracking.Distribution.Storage;
using System;
using System.Collections.Generic;

namespace Foundation.Tracking.Distribution.Channel
{
    public interface IBatch
    {
        bool IsEmpty { get; }
        bool CanAppend { get; }
        int AmountForAppend { get; }

        bool TryAppend(EventRecord record);

        IReadOnlyList<EventRecord> AppendRange(IList<EventRecord> records);

        IReadOnlyList<EventRecord> AsReadOnly();

        void ForEach(Action<EventRecord> action);
    }
}
