using System;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Common.Events
{
    /// <summary>
    /// Carries events between services that do not know each other.
    /// </summary>
    public interface IEventBus
    {
        /// <summary>
        /// Calls <paramref name="handler"/> with each published event of type T (or of a type
        /// derived from it) until the subscription is disposed.
        /// </summary>
        ISubscription Subscribe<T>(Action<T> handler);

        Task PublishAsync<T>(T evt, CancellationToken cancellationToken = default);
    }

    public interface ISubscription : IDisposable
    {
    }

    /// <summary>
    /// Base of the events sent over the bus.
    /// </summary>
    public abstract class EventBase
    {
    }
}
