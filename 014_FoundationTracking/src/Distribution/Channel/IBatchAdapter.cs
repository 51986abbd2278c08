/*
 * Asynchronous writer that emits either a single event record or a whole batch.
 */
using Foundation.Tracking.Distribution.Storage;
using System.Threading.Tasks;

namespace Foundation.Tracking.Distribution.Channel
{
    public interface IBatchAdapter
    {
        Task WriteRecord(EventRecord record);

        Task WriteBatch(IBatch batch);
    }
}
