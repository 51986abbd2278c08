/*
 * Given an event name and its property bag, returns a read-only property dictionary that may carry
 * updated values.
 */
using System.Collections.Generic;

namespace Foundation.Tracking.Distribution.Events
{
    public interface IEventBuilder
    {
        IReadOnlyDictionary<string, object> UpdateProperties(string eventName,
            IReadOnlyDictionary<string, object> propertiesBag);
    }
}
