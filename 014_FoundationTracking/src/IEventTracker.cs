/*
 * Synchronous entry point that tracks a named event with its read-only properties.
 */
using System.Collections.Generic;

namespace Foundation.Tracking
{
    public interface IEventTracker
    {
        void Track(string eventName, IReadOnlyDictionary<string, object> propertyBag);
    }
}
