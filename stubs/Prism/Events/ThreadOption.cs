// Stand-in for Prism's ThreadOption: where a PubSubEvent subscriber is called.
namespace Prism.Events
{
    public enum ThreadOption
    {
        /// <summary>On the thread that publishes, before Publish returns.</summary>
        PublisherThread,

        /// <summary>Posted to the UI synchronization context the EventAggregator was created on.</summary>
        UIThread
    }
}
