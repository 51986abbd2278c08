/*
 * Turns tracked events into batches. Metadata is serialized to bytes, wrapped as records, grouped
 * by a batch block of the given size and handed to the receive action one batch at a time. Flush
 * markers travel down the same chain as the events, so a marker reaches the batch block after
 * every event posted before it and then forces out a partial batch. The marker's task completes
 * once that batch has been delivered. Complete travels down the completion links to the action
 * block, whose Completion the pipeline exposes.
 */
namespace Foundation.Tracking.Distribution {

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Threading.Tasks.Dataflow;

    using Foundation.Annotations;
    using Foundation.Extensions;
    using Foundation.Tracking.Distribution.Events;
    using Foundation.Tracking.Distribution.Storage;

    using JetBrains.Annotations;

    using NLog;

    internal sealed class EventsBatchingPipeline {

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private static readonly DataflowLinkOptions PropagateCompletionOption = new DataflowLinkOptions {
            PropagateCompletion = true
        };

        /// <summary>
        /// With one degree of parallelism the receive action is never run for two batches at once.
        /// </summary>
        private static readonly ExecutionDataflowBlockOptions ActionMaxDegreeOfParallelism = new ExecutionDataflowBlockOptions {
            MaxDegreeOfParallelism = 1
        };

        /// <summary>
        /// -1 means unbounded. The transform blocks may run items in parallel, but they still emit
        /// them in input order because EnsureOrdered defaults to true, and the flush markers depend
        /// on that order.
        /// </summary>
        private static readonly ExecutionDataflowBlockOptions BlocksMaxDegreeOfParallelism = new ExecutionDataflowBlockOptions {
            MaxDegreeOfParallelism = -1
        };

        private readonly IEventSerializer _eventSerializer;
        private readonly Func<IReadOnlyCollection<EventRecord>, Task> _receiveAction;

        /// <summary>
        /// Holds the events and, behind them, the flush markers.
        /// </summary>
        private readonly BufferBlock<object> _eventsBufferBlock;

        /// <summary>
        /// Its output is a byte array for an event or the unchanged marker.
        /// </summary>
        private readonly TransformBlock<object, object> _serializeEventsBlock;
        private readonly BatchBlock<BatchItem> _batchEventsBlock;
        private readonly ActionBlock<BatchItem[]> _actionEventsBlock;

        public EventsBatchingPipeline([NotNull] IEventSerializer eventSerializer, int batchSize, [NotNull] Func<IReadOnlyCollection<EventRecord>, Task> receiveAction) {
            _eventSerializer = eventSerializer.NotNull("eventSerializer");
            _receiveAction = receiveAction.NotNull("receiveAction");

            _eventsBufferBlock = new BufferBlock<object>();
            // A flush marker passes the serialize and record stages as it is.
            _serializeEventsBlock = new TransformBlock<object, object>(item => item is TrackMetadata metadata ? SerializeEvent(metadata) : item, BlocksMaxDegreeOfParallelism);
            // Any item that is not a BatchItem must be the byte array from the serialize stage, so
            // the cast holds.
            var convertToEventRecordBlock = new TransformBlock<object, BatchItem>(item => item as BatchItem ?? TransformEvent((byte[])item), BlocksMaxDegreeOfParallelism);
            // BatchBlock requires batchSize to be at least 1 and throws otherwise.
            _batchEventsBlock = new BatchBlock<BatchItem>(batchSize);
            _actionEventsBlock = new ActionBlock<BatchItem[]>(ReceiveAction, ActionMaxDegreeOfParallelism);

            _eventsBufferBlock.LinkTo(_serializeEventsBlock, PropagateCompletionOption);
            _serializeEventsBlock.LinkTo(convertToEventRecordBlock, PropagateCompletionOption);
            // The record block hands its items on in order, so when it offers a marker every event
            // sent before the marker is in the batch block already.
            convertToEventRecordBlock.LinkTo(new ActionBlock<BatchItem>(TriggerBatch), item => item is NotifyConsumedBatchItem);
            // The marker link is registered first, so markers go to TriggerBatch. Events fail its
            // predicate and fall through to this link.
            convertToEventRecordBlock.LinkTo(_batchEventsBlock, PropagateCompletionOption);
            _batchEventsBlock.LinkTo(_actionEventsBlock, PropagateCompletionOption);
        }

        /// <summary>
        /// This task finishes after Complete, once every batch has been delivered. That includes
        /// the final partial batch, which the batch block emits when it completes.
        /// </summary>
        public Task Completion {
            get { return _actionEventsBlock.Completion; }
        }

        /// <summary>
        /// Posts a marker after the pending events; once they reach the batch block the marker
        /// follows them and forces a partial batch. The marker is consumed in the finally block of
        /// the delivery that holds it, so the await ends when that batch is handed over, even if
        /// the receive action throws.
        /// </summary>
        public async Task TriggerBatchAsync() {
            var flushObject = new NotifyConsumedBatchItem();
            // If the pipeline is already completed the post is refused and the call returns at
            // once.
            if (!DataflowBlock.Post(_eventsBufferBlock, flushObject)) {
                return;
            }
            await flushObject.ConsumedTask.ConfigureAwait(false);
        }

        private void TriggerBatch(BatchItem flushObject) {
            // A batch block completed meanwhile refuses the marker; its waiter is released at once.
            if (!DataflowBlock.Post(_batchEventsBlock, flushObject)) {
                flushObject.Consumed();
                return;
            }
            // This emits whatever the block holds, marker included. For example, with batchSize
            // 100, three events and then a marker give a batch of four items, and the receive
            // action sees the three events.
            _batchEventsBlock.TriggerBatch();
        }

        public void Complete() {
            Logger.Trace("Complete signal received.");
            // Markers posted after this call are refused, so TriggerBatchAsync returns at once.
            _eventsBufferBlock.Complete();
        }

        public async Task<bool> SendAsync(TrackMetadata record) {
            // The buffer block is unbounded, so this returns false only when the pipeline has
            // stopped accepting items, for example after Complete.
            return await _eventsBufferBlock.SendAsync(record).ConfigureAwait(continueOnCapturedContext: false);
        }

        private byte[] SerializeEvent(TrackMetadata metadata) {
            var result = _eventSerializer.SerializeEvent(metadata);
            Logger.Trace(CultureInfo.InvariantCulture, "{0}: serialized bytes: {1}", "SerializeEvent", result.Length);
            return result;
        }

        private EventRecordContainer TransformEvent(byte[] bytes) {
            return new EventRecordContainer(new EventRecord(bytes));
        }

        private async Task ReceiveAction(BatchItem[] records) {
            // OfType drops the markers, so the receive action only ever sees event records.
            var eventsForProcessing = records.OfType<EventRecordContainer>().Select(container => container.EventRecord).ToReadOnlyCollection(records.Length);
            try {
                await _receiveAction.Invoke(eventsForProcessing).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex) {
                // The exception is logged and swallowed, so the action block is not faulted and
                // later batches keep flowing.
                Logger.Error(CultureInfo.InvariantCulture, "{0}: receive action failed: {1}", "ReceiveAction", ex);
            }
            finally {
                // Consumed releases every marker in the batch. For event records it does nothing.
                foreach (var record in records) {
                    record.Consumed();
                }
            }
        }

        /// <summary>
        /// Calls to this method are removed from non-DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        private void TraceCompletion() {
            _eventsBufferBlock.Completion.ContinueWith(_ => Logger.Trace("_eventsBufferBlock Completion"), TaskScheduler.Default);
            _serializeEventsBlock.Completion.ContinueWith(_ => Logger.Trace("_serializeEventsBlock Completion"), TaskScheduler.Default);
            _batchEventsBlock.Completion.ContinueWith(_ => Logger.Trace("_batchEventsBlock Completion"), TaskScheduler.Default);
            _actionEventsBlock.Completion.ContinueWith(_ => Logger.Trace("_actionEventsBlock Completion"), TaskScheduler.Default);
        }

        /// <summary>
        /// Shared base type that lets events and markers pass through the same batch block.
        /// </summary>
        private abstract class BatchItem {
            public abstract void Consumed();
        }

        private sealed class EventRecordContainer : BatchItem {

            public EventRecordContainer(EventRecord eventRecord) {
                EventRecord = eventRecord;
            }

            public EventRecord EventRecord { get; }

            public override void Consumed() { }
        }

        private class NotifyConsumedBatchItem : BatchItem {

            private readonly TaskCompletionSource<object> _taskCompletionSource;

            public NotifyConsumedBatchItem() {
                // A default TaskCompletionSource may run the awaiter's continuation inline on the
                // thread that calls Consumed.
                _taskCompletionSource = new TaskCompletionSource<object>();
            }

            public Task ConsumedTask {
                get { return _taskCompletionSource.Task; }
            }

            public override void Consumed() {
                // TrySetResult turns any second call into a no-op instead of throwing.
                _taskCompletionSource.TrySetResult(null);
            }
        }
    }
}
