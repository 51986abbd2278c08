/*
 * Accepts tracked events, drops any that an enabled filter rejects, runs the registered builders
 * over their properties and queues a write of the result to the backlog. A timer flushes the
 * backlog once per period on a thread-pool task. Builders and filters are kept as immutable sets
 * that are replaced whole, so Track works on a snapshot while other threads add or remove entries.
 * Dispose stops the timer first and then blocks until the events queue has completed.
 */
namespace Foundation.Tracking.Distribution {

    using System;
    using System.Collections.Immutable;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Foundation.Annotations;
    using Foundation.Common.Threading;
    using Foundation.Extensions;
    using Foundation.Tracking.Distribution.Events;

    using JetBrains.Annotations;

    public sealed class EventLog : IEventTracker, IDisposable {

        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly IEventBacklog _backlog;
        private readonly AsyncExecutionQueue _eventsQueue;
        private readonly Timer _sendArchivedEventsTimer;
        /// <summary>
        /// Each of these sets is only ever replaced with a new set and never changed in place;
        /// readers take the current reference with CompareExchange.
        /// </summary>
        private IImmutableSet<IEventBuilder> _eventBuilders;
        private IImmutableSet<IEventFilter> _eventFilters;
        private TimeSpan _sendArchivedEventsPeriod;

        public EventLog(IEventBacklog backlog, TimeSpan sendArchivedEventsPeriod) {
            _backlog = backlog.NotNull("backlog");
            if (sendArchivedEventsPeriod <= TimeSpan.Zero) {
                throw new ArgumentOutOfRangeException("sendArchivedEventsPeriod", sendArchivedEventsPeriod, "must be greater than 0.");
            }
            _sendArchivedEventsPeriod = sendArchivedEventsPeriod;
            _eventsQueue = new AsyncExecutionQueue(-1, 1000);
            _eventBuilders = ImmutableHashSet<IEventBuilder>.Empty;
            _eventFilters = ImmutableHashSet<IEventFilter>.Empty;
            // The first flush fires one period after construction and then once every period.
            _sendArchivedEventsTimer = new Timer(SendArchivedEventsCallback, null, sendArchivedEventsPeriod, sendArchivedEventsPeriod);
        }

        public TimeSpan SendArchivedEventsPeriod {
            get { return _sendArchivedEventsPeriod; }
            set {
                if (value <= TimeSpan.Zero) {
                    throw new ArgumentOutOfRangeException("value", value, "must be greater than 0.");
                }
                _sendArchivedEventsPeriod = value;
                // A zero due time makes the timer fire a flush at once and then every new period.
                // For example, setting 30 seconds flushes now, then at 30 s, 60 s and so on.
                _sendArchivedEventsTimer.Change(TimeSpan.Zero, value);
            }
        }

        /// <summary>
        /// The timer is disposed first so that no new flush is started while the queue is
        /// completing.
        /// </summary>
        public void Dispose() {
            _sendArchivedEventsTimer.Dispose();
            // blocks current thread because IAsyncExecutionQueue does not implement IAsyncDisposable :( 
            _eventsQueue.Complete().GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// Invalid input is logged and dropped rather than thrown. A valid event is written to the
        /// backlog later by the queue, so Track returns before the write happens.
        /// </summary>
        public void Track(string eventName, IReadOnlyDictionary<string, object> propertyBag) {
            if (string.IsNullOrWhiteSpace(eventName)) {
                Logger.Error("Cannot track event because event name is empty!");
                return;
            }
            if (propertyBag == null) {
                Logger.Error(CultureInfo.InvariantCulture, "Cannot track event '{0}' because its property bag is null.", eventName);
                return;
            }
            // With no enabled filters, All over an empty sequence is true, so the event is kept.
            if (!MatchFilters(eventName, propertyBag)) {
                return;
            }
            // The metadata is built now, so builders added or removed afterwards do not change
            // events that are already queued.
            var metadata = CreateTrackMetadata(eventName, propertyBag);
            if (!_eventsQueue.Schedule(new EventTrackExecutable(_backlog, metadata))) {
                Logger.Warn("Unable to schedule reporting, queue is full.");
            }
        }

        /// <summary>
        /// Only the backlog is flushed here. Writes still waiting in the events queue are not
        /// awaited by this call.
        /// </summary>
        public async Task Flush() {
            await _backlog.Flush().ConfigureAwait(continueOnCapturedContext: false);
        }

        public void AddEventBuilder([NotNull] IEventBuilder builder) {
            builder.NotNull("builder");
            Interlocked.Exchange(ref _eventBuilders, _eventBuilders.Add(builder));
        }

        public void RemoveEventBuilder([NotNull] IEventBuilder builder) {
            builder.NotNull("builder");
            Interlocked.Exchange(ref _eventBuilders, _eventBuilders.Remove(builder));
        }

        public void AddEventFilter([NotNull] IEventFilter filter) {
            filter.NotNull("filter");
            Interlocked.Exchange(ref _eventFilters, _eventFilters.Add(filter));
        }

        public void RemoveEventFilter([NotNull] IEventFilter filter) {
            filter.NotNull("filter");
            Interlocked.Exchange(ref _eventFilters, _eventFilters.Remove(filter));
        }

        private bool MatchFilters(string eventName, IEnumerable<KeyValuePair<string, object>> propertyBag) {
            // CompareExchange with null and null reads the current set reference atomically.
            // Disabled filters are skipped, and any one enabled filter that does not match drops
            // the event. For example, with A enabled and matching and B disabled and not matching,
            // the event is kept.
            return Interlocked.CompareExchange(ref _eventFilters, null, null).Where(x => x.IsEnabled).All(x => x.Match(eventName, propertyBag));
        }

        private void SendArchivedEventsCallback(object state) {
            // Task.Run keeps the timer thread from waiting on the flush. The returned task is not
            // observed.
            Task.Run(Flush);
        }

        private TrackMetadata CreateTrackMetadata(string eventName, IReadOnlyDictionary<string, object> propertyBag) {
            var actual = propertyBag;
            // Each builder receives the output of the one before it. An ImmutableHashSet does not
            // enumerate in insertion order, so the chaining order is not the order of
            // AddEventBuilder calls.
            foreach (var builder in Interlocked.CompareExchange(ref _eventBuilders, null, null)) {
                actual = builder.UpdateProperties(eventName, actual);
            }
            // The properties are copied into a new dictionary, so the metadata does not hold the
            // caller's or a builder's dictionary.
            var properties = actual.ToDictionary(pair => pair.Key, pair => pair.Value);
            return new TrackMetadata(eventName, properties);
        }

        /// <summary>
        /// The work item that the queue runs: it writes one event's metadata to the backlog.
        /// </summary>
        private readonly struct EventTrackExecutable : IAsyncExecutable {

            private readonly IEventBacklog _backlog;
            private readonly TrackMetadata _metadata;

            public EventTrackExecutable(IEventBacklog backlog, TrackMetadata metadata) {
                _backlog = backlog.NotNull("backlog");
                _metadata = metadata.NotNull("metadata");
            }

            public async Task Execute() {
                await _backlog.Write(_metadata).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }
}
