/*
 * Tracks a strongly typed meta-event instance rather than a name and a property bag.
 */
namespace Foundation.Tracking
{
    public interface IMetaEventTracker
    {
        void Track<TEvent>(TEvent instance)
            where TEvent: class, IMetaEvent<TEvent>;
    }
}
