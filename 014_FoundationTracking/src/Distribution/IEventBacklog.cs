/*
 * Asynchronous sink that accepts tracked events one at a time and can be flushed on demand.
 */
using System.Threading.Tasks;

namespace Foundation.Tracking.Distribution
{
    public interface IEventBacklog
    {
        Task Write(TrackMetadata eventObject);

        Task Flush();
    }
}
