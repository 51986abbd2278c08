/*
 * Passes Write and Flush through to a wrapped IEventBacklog; subclasses can override Write to
 * intercept events, but Flush is not virtual and always forwards unchanged.
 */
using System.Threading.Tasks;

using JetBrains.Annotations;

namespace Foundation.Tracking.Distribution
{
    public class EventBacklogDecoratorBase : IEventBacklog
    {
        protected EventBacklogDecoratorBase([NotNull] IEventBacklog source)
        {
            NextSource = Foundation.Annotations.Check.NotNull(source, nameof(source));
        }

        private IEventBacklog NextSource { get; }

		[NotNull]
		public virtual Task Write([NotNull] TrackMetadata eventObject)
		{
			return NextSource.Write(eventObject);
		}

		[NotNull]
		public Task Flush()
		{
			return NextSource.Flush();
		}
    }
}
