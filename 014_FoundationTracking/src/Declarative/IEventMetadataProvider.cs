/*
 * Maps a meta-event type, one implementing IMetaEvent of itself, to its event name string.
 */
namespace Foundation.Tracking.Declarative
{
    public interface IEventMetadataProvider
    {
        string GetEventName<T>() where T: class, IMetaEvent<T>;
    }
}
