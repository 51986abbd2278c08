/*
 * Predicate over an event name and its properties, with a flag reporting whether the filter is
 * enabled.
 */
using System.Collections.Generic;

namespace Foundation.Tracking.Distribution.Events
{
    public interface IEventFilter
    {
        bool IsEnabled { get; }
        bool Match(string eventName, IEnumerable<KeyValuePair<string, object>> propertyBag);
    }
}
