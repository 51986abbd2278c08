/*
 * Posts a named event with its property bag asynchronously at a given dispatch priority.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Foundation.Tracking
{
    public interface IEventDispatcher
    {
        Task Post(string eventName, IDictionary<string, object> propertyBag, DispatchPriority priority);
    }
}
