/*
 * Turns the metadata of one tracked event into a byte array.
 */
namespace Foundation.Tracking.Distribution.Events
{
    public interface IEventSerializer
    {
        byte[] SerializeEvent(TrackMetadata metadata);
    }
}
