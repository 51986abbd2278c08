/*
 * Receives a sequence of tracked event metadata to consume.
 */
using System.Collections.Generic;

namespace Foundation.Tracking
{
    public interface ITransientStorageConsumer
    {
        void Consume(IEnumerable<TrackMetadata> metadatas);
    }
}
