using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Debugging;
using Foundation.Common.Web;
using Foundation.Tracking.Distribution.Channel;
using Foundation.Tracking.Distribution.Events;
using Foundation.Tracking.Distribution.Storage;

using JetBrains.Annotations;

using NLog;

using static System.Globalization.CultureInfo;

namespace Foundation.Tracking.Distribution
{
	/// <summary>
	/// Event backlog. Event flow control.
	/// </summary>
	public sealed class EventBacklog : IEventBacklog, IAsyncDisposable, IDisposable
	{
		/// <summary>
		/// Blocking timeout for sending events from backlog.
		/// </summary>
		private static readonly TimeSpan FinalSendingTimeout;

		/// <summary>
		/// Blocking timeout for store events from backlog.
		/// </summary>
		private static readonly TimeSpan FinalStoreTimeout;

		/// <summary>
		/// Logger instance.
		/// </summary>
		private static readonly ILogger Logger;

		/// <summary>
		/// A container that provides mechanisms to control and restrict its contents as a parts of the pattern.
		/// </summary>
		/// <remarks>
		/// A quirk is an alternative way of doing something, 
		/// especially a strange one that seems to be a habit.
		/// </remarks>
		private static QuirkContainer s_quirkContainer;

		/// <summary>
		/// Relative url to server API.
		/// </summary>
		/// <seealso cref="Boundaries"/>
		private readonly Uri _relativeApiUrl;

		/// <summary>
		/// Backend server channel.
		/// </summary>
		private readonly HttpChannel _httpChannel;
		/// <summary>
		/// Subscription to traffic-diversion changes; disposing it first in DisposeAsync stops
		/// cancellation sources from being swapped while shutdown is waiting.
		/// </summary>
		private readonly IDisposable _isTrafficDivertedUnsubscriber;

		/// <summary>
		/// Logging policy.
		/// </summary>
		private readonly DistributionPolicy _distributionPolicy;

		/// <summary>
		/// Instance of event serialization object.
		/// </summary>
		/// <seealso cref="IEventSerializer"/>
		private readonly IBatchAdapterFactory _batchAdapterFactory;

		/// <summary>
		/// A instance of store that used to store events data.
		/// </summary>
		private readonly IEventStorage _eventStorage;

		/// <summary>
		/// Batching pipeline used to prepare data for sending to backend.
		/// </summary>
		private readonly EventsBatchingPipeline _eventsPipeline;

		/// <summary>
		/// Cancellation token source that applies on final storing in disposing.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Token signals cancellation and throws a <see cref="OperationCanceledException"/> after <see cref="FinalStoreTimeout"/>.
		/// </para>
		/// </remarks>
		private readonly CancellationTokenSource _finalStoreCancellationTokenSource;

		/// <summary>
		/// Cancellation token source that applies on sending.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
		/// <summary>
		/// Last seen diversion state as 0 or 1, held in a long so that Interlocked.Exchange can
		/// detect a real change.
		/// </summary>
		private long _isTrafficDivertedCached;

		/// <summary>
		/// Static constructor.
		/// </summary>
		static EventBacklog()
		{
			// Shutdown gives pending sends 3 seconds, then the store step 1 more second, so a
			// final flush blocks for roughly 4 seconds at most.
			Logger = LogManager.GetCurrentClassLogger();
			FinalSendingTimeout = TimeSpan.FromSeconds(3);
			FinalStoreTimeout = TimeSpan.FromSeconds(1);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EventBacklog"/> class
		/// </summary>
		/// <param name="distributionPolicy">
		/// Limitation policy
		/// </param>
		/// <param name="httpChannel">
		/// Channel of event backlog
		/// </param>
		/// <param name="gprTopic">
		/// Global power reporter topic.
		/// </param>
		/// <param name="isTrafficDiverted">
		/// Traffic divert indicator
		/// </param>
		/// <param name="eventStorage">
		/// Store for persisting and retrieving events, which are not sent yet. 
		/// It's need for saving events, if sending is failed. 
		/// And provides queue behaviour of event distribution
		/// </param>
		/// <param name="batchAdapterFactory">
		/// Serialization logic. It will be used to serialize event before request.
		/// </param> 
		/// <exception cref="ArgumentNullException">
		/// A argument specified for event backlog is a <see langword="null"/> reference.
		/// </exception>
		public EventBacklog(
			[NotNull] DistributionPolicy distributionPolicy,
			[NotNull] HttpChannel httpChannel,
			[NotNull] IValueProvider<string> gprTopic,
			[NotNull] IValueProvider<Bool> isTrafficDiverted,
			[NotNull] IEventStorage eventStorage,
			[NotNull] IBatchAdapterFactory batchAdapterFactory)
			: this(distributionPolicy, httpChannel, gprTopic, isTrafficDiverted, eventStorage, batchAdapterFactory, new DefaultJsonEventSerializer())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EventBacklog"/> class
		/// </summary>
		/// <param name="distributionPolicy">
		/// Distribution policy
		/// </param>
		/// <param name="httpChannel">
		/// Channel of event backlog
		/// </param>
		/// <param name="gprTopic">
		/// Global power reporter topic.
		/// </param>
		/// <param name="isTrafficDiverted">
		/// Traffic divert indicator
		/// </param>
		/// <param name="eventStorage">
		/// Store for persisting and retrieving events, which are not sent yet. 
		/// It's need for saving events, if sending is failed. 
		/// And provides queue behaviour of event distribution
		/// </param>
		/// <param name="batchAdapterFactory">
		/// Serialization logic. It will be used to serialize event before request.
		/// </param>
		/// <param name="eventSerializer">
		/// 	Serialization logic. It will be used to serialize event before request.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// A argument specified for event backlog is a <see langword="null"/> reference.
		/// </exception>
		public EventBacklog(
			[NotNull] DistributionPolicy distributionPolicy,
			[NotNull] HttpChannel httpChannel,
			[NotNull] IValueProvider<string> gprTopic,
			[NotNull] IValueProvider<Bool> isTrafficDiverted,
			[NotNull] IEventStorage eventStorage,
			[NotNull] IBatchAdapterFactory batchAdapterFactory,
			[NotNull] IEventSerializer eventSerializer)
		{
			Check.NotNull(distributionPolicy, nameof(distributionPolicy));
			Check.NotNull(httpChannel, nameof(httpChannel));
			Check.NotNull(gprTopic, nameof(gprTopic));
			Check.NotNull(eventStorage, nameof(eventStorage));
			Check.NotNull(batchAdapterFactory, nameof(batchAdapterFactory));
			Check.NotNull(eventSerializer, nameof(eventSerializer));

			_distributionPolicy = distributionPolicy;
			_httpChannel = httpChannel;
			_eventStorage = eventStorage;
			_batchAdapterFactory = batchAdapterFactory;

			_relativeApiUrl = CreateRelativeApiUrl(gprTopic);

			// Batches produced by the pipeline are delivered to Receive, which sends them together
			// with archived records.
			_eventsPipeline = new EventsBatchingPipeline(eventSerializer, _distributionPolicy.BatchLimit, Receive);
			_cancellationTokenSource = new CancellationTokenSource();
			_finalStoreCancellationTokenSource = new CancellationTokenSource();

			// A provider that cannot be observed leaves the unsubscriber null, which is why it is
			// disposed with ?..
			isTrafficDiverted.TryObserveValueChanged(HandleIsTrafficDivertedValueChanged, out _isTrafficDivertedUnsubscriber);
		}

		/// <summary>
		/// A delegate that represents a callback method that invokes on sending event to specified URL is failed.
		/// </summary>
		public event ValueEventHandler<Uri> EndpointFailed;

		/// <summary>
		/// Gets the shared <see cref="QuirkContainer"/> instance that used by a <see cref="EventBacklog"/>.
		/// </summary>
		private static QuirkContainer QuirkContainer
		{
			get
			{
				// Lazy and unsynchronized; concurrent first calls may each look up the container,
				// and the later assignment wins.
				if (s_quirkContainer != null)
				{
					return s_quirkContainer;
				}

				s_quirkContainer = Quirks.Instance["reporting"];
				
				return s_quirkContainer;
			}
		}

		/// <summary>
		/// 	Creates a relative <see cref="Uri"/> to server API where events backlog should send event data.
		/// </summary>
		/// <param name="gprTopic">
		/// 	Global power reporter topic.
		/// </param>
		/// <returns>
		/// 	A constructed and initialized instance of <see cref="Uri"/> type that represents a url to server API to report.
		/// </returns>
		[NotNull]
		[Pure]
		private static Uri CreateRelativeApiUrl([NotNull] IValueProvider<string> gprTopic)
		{
			string topic = gprTopic.Value;

			// A "topic" quirk value, when present, overrides the topic given by the provider.
			topic = QuirkContainer.Get<string>("topic").Value ?? topic;

			// Kept relative so that the channel base address decides the host, e.g. topic "main"
			// becomes "api/report/main".
			return new Uri("api/report/" + topic, UriKind.Relative);
		}

		/// <summary>
		/// Writes an event data to backlog.
		/// </summary>
		/// 
		/// <param name="eventObject">
		/// An event data to store in event backlog.
		/// </param>
		/// 
		/// <returns>
		///   <para>Returns <see cref="Task"/> that represents a asynchronous write operation.
		///   </para>
		/// </returns>
		/// 
		/// <exception cref="ArgumentNullException">
		/// 	An event data specified for event backlog is a <see langword="null" /> reference.
		/// </exception>
		[NotNull]
		public async Task Write([NotNull] TrackMetadata eventObject)
		{
			Check.NotNull(eventObject, nameof(eventObject));

			// SendAsync returns false once the pipeline has been completed, so writes made after
			// DisposeAsync are logged and dropped.
			bool result = await _eventsPipeline.SendAsync(eventObject).ConfigureAwait(false);

			if (!result)
			{
				Logger.Warn("Can't send event cose pipeline complete.");
			}
		}

		/// <summary>
		/// 	Flushes a backlog.
		/// </summary>
		/// <returns>
		/// Returns <see cref="Task"/> that represents messages batching in async manner.
		/// </returns>
		[NotNull]
		public async Task Flush()
		{
			await _eventsPipeline.TriggerBatchAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// 	Releases all internally used resources and invokes operation of recording of final event data.
		/// </summary>
		/// <returns>
		/// Returns a <see cref="ValueTask"/> that represents finalizing operation.
		/// </returns>
		public async ValueTask DisposeAsync()
		{
			Logger.Trace("Disposing...");
			_isTrafficDivertedUnsubscriber?.Dispose();
			
			// Completing the pipeline first lets it release its remaining records to Receive
			// before WaitSending watches Completion.
			_eventsPipeline.Complete();

			Logger.Trace("Disposing, wait sending...");
			var stopwatch = ValueStopwatch.StartNew();
			await WaitSending().ConfigureAwait(false);
			Logger.Trace("Disposing, sending took {0:g}...", stopwatch.Elapsed);

			Logger.Trace("Disposing fin.");

		}

		/// <summary>
		/// 	Releases all internally used resources synchronously.
		/// </summary>
		public void Dispose()
		{
			// Does not wait for anything; DisposeAsync is what drains pending events.
			_finalStoreCancellationTokenSource.Dispose();
			_cancellationTokenSource?.Dispose();
		}

		/// <summary>
		/// 	Processes the specified records.
		/// </summary>
		/// <param name="records">
		/// 	Records to process.
		/// </param>
		/// <returns>
		/// Returns <see cref="Task"/> that represents a asynchronous operation.
		/// </returns>
		[NotNull]
		private async Task Receive([NotNull] IReadOnlyCollection<EventRecord> records)
		{
			Logger.Trace("{0}: received {1} records.", nameof(Receive), records.Count);

			try
			{
				// A read through CompareExchange gives the current source atomically; it becomes
				// null once WaitSending has taken it, and sending then proceeds without
				// cancellation.
				CancellationToken token = Interlocked.CompareExchange(ref _cancellationTokenSource, null, null)
					?.Token ?? CancellationToken.None;

				await FlushCore(records, true, token).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				Logger.Warn("Flush operation cancelled.");
			}
			catch (Exception exception)
			{
				Logger.Error(exception, "Unable flush on receive.");

				// Failures other than cancellation are rethrown into the pipeline.
				throw;
			}
		}

		private async void HandleIsTrafficDivertedValueChanged([CanBeNull] object sender, [NotNull] ValueEventArgs<Bool> args)
		{
			// Only a real change of state recycles connections; repeated notifications with the
			// same value are ignored.
			long value = args.Value ? 1L : 0L;

			if (Interlocked.Exchange(ref _isTrafficDivertedCached, value) == value)
			{
				return;
			}

			// Invalidates cached connections, because DNS will be different on Diversions
			await _httpChannel.Recycle().ConfigureAwait(false);

			// The new source is installed before the old one is cancelled, so Receive calls that
			// start afterwards pick up a live token.
			var newCancellationTokenSource = new CancellationTokenSource();
			var cancellationTokenSource = Interlocked.Exchange(ref _cancellationTokenSource, newCancellationTokenSource);

			try
			{
				// The old source may already have been disposed by WaitSending, which makes Cancel
				// throw ObjectDisposedException.
				cancellationTokenSource?.Cancel();
			}
			catch (ObjectDisposedException)
			{
			}
			finally
			{
				cancellationTokenSource?.Dispose();
			}
		}

		/// <summary>
		/// Flushes backlog.
		/// </summary>
		/// 
		/// <param name="records">
		/// Records to flush.
		/// </param>
		/// <param name="sendArchived">
		/// Append previously failed to send records to outgoing batch
		/// </param>
		/// <param name="token">
		///   Cancellation token that signals a need to interrupt operation execution.
		/// </param>
		/// 
		/// <returns>
		/// Returns a <see cref="Task"/> that represents a asynchronous operation.
		/// </returns>
		/// 
		/// <exception cref="ArgumentNullException">
		/// The record sequence specified for flush operation is a <see langword="null"/> reference.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		///   Operation was canceled via specified token.
		/// </exception>
		/// 
		/// <exception cref="HttpChannelException">
		/// HTTP channel is missed or disposed.
		/// </exception>
		/// <exception cref="HttpChannelException">
		/// Received a non-success status code in the invoke operation result.
		/// </exception>
		/// <exception cref="TimeoutException">
		/// Sending data to remote host is timeout.
		/// </exception>
		/// <exception cref="HttpRequestException">
		/// Request operation is failed.
		/// </exception>
		/// <exception cref="ObjectDisposedException">
		/// Resource that used in flush operation execution is released.
		/// </exception>
		/// <exception cref="FileNotFoundException">
		///   File that used in append operation was not found.
		/// </exception>
		private async Task FlushCore([NotNull] IReadOnlyCollection<EventRecord> records, bool sendArchived, CancellationToken token)
		{
			Check.NotNull(records, nameof(records));

			Logger.Trace("{0}: records to send: {1}", nameof(FlushCore), records.Count);
			// The incoming records are split first so that no batch exceeds BatchLimit.
			List<IBatch> batches = LimitedRecordsBatch.CreateBatchList(records, _distributionPolicy.BatchLimit).ToList();

			if (sendArchived)
			{
				// Stored records are added after the fresh ones, so fresh events keep their place
				// at the front of the send order.
				try
				{
					await AppendFromArchive(batches, token).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
					Logger.Trace("Retrieving archived events data operation canceled.");
				}
			}

			foreach (var batch in batches)
			{
				// NOTE: On error, unsent batches should be left in the storage intact for 
				// the subsequent send retry or until their life expires. 

				await UnsafeTrySendBatch(batch, token).ConfigureAwait(false);
			}
		}

		private async Task AppendFromArchive(IList<IBatch> batches, CancellationToken token)
		{
			if (batches.Count > 0)
			{
				// The partly filled last batch is topped up with stored records before any new
				// batches are formed.
				var latestBatch = batches.Last();

				if (latestBatch.CanAppend)
				{
					IList<EventRecord> retent = await Retent(latestBatch.AmountForAppend, token).ConfigureAwait(false);
					
					latestBatch.AppendRange(retent);
				}
			}

			IList<EventRecord> retented;

			do
			{
				// Keeps retrieving until storage yields no eligible record; each record must leave
				// the eligible set, through send-attempt count or storage behaviour, or the loop
				// never ends.
				retented = await Retent(_distributionPolicy.BatchLimit, token).ConfigureAwait(false);

				foreach (IBatch batch in LimitedRecordsBatch.CreateBatchList(retented, _distributionPolicy.BatchLimit))
				{
					batches.Add(batch);
				}

			} while (retented.Count > 0);
		}

		/// <summary>
		/// Sends specified batch.
		/// </summary>
		/// <param name="batch">
		/// Batch to send
		/// </param>
		/// <param name="token">
		///   Cancellation token that signals a need to interrupt operation execution.
		/// </param>
		/// <returns>
		/// Returns a <see cref="Task"/> that represents a asynchronous operation.
		/// </returns>
		private async Task<bool> UnsafeTrySendBatch([NotNull] IBatch batch, CancellationToken token)
		{
			// An empty batch counts as sent so that no request is made.
			if (batch.IsEmpty)
			{
				Logger.Trace("{0}: received empty batch.", nameof(UnsafeTrySendBatch));
				return true;
			}

			try
			{
				await UnsafeSendBatch(batch, token).ConfigureAwait(false);

				return true;
			}
			catch (OperationCanceledException)
			{
				// OperationCanceledException occurs when instruction sending is interrupted (or invoked,
				// which is possible) during traffeck migration into diversion network.
				// Different netwroks may behave differently.
				// Generally, sending need to be restarted for the next network if this happen, 
				// it'd better do that in another thread of execution.
				Logger.Trace("Sending events data operation canceled.");
			}
			catch (HttpChannelException exception)
			{
				Logger.Error(exception, "Unable to send events data to {0}.", _httpChannel.BaseAddress);
				EndpointFailed.SafeEmit(this, _httpChannel.BaseAddress);
			}
			catch (HttpRequestException exception)
			{
				Logger.Error(exception, "Unable to send events data to {0}.", _httpChannel.BaseAddress);
				EndpointFailed.SafeEmit(this, _httpChannel.BaseAddress);
			}
			catch (TimeoutException exception)
			{
				Logger.Error(exception, "Unable to send events data to {0}.", _httpChannel.BaseAddress);
				EndpointFailed.SafeEmit(this, _httpChannel.BaseAddress);
			}

			// Operations below are out of 'catch' block because it is need in 'await' expression,
			// which is not allowed in 'catch' block.
			// At this step, all send attempts are failed and now it's need to store batch records for
			// sending them later.

			// Store events for future sending
			if (!batch.IsEmpty)
			{
				// Reached after any failure, cancellation included, so records that were retrieved
				// are stored again with their attempt count already raised.
				IReadOnlyList<EventRecord> records = batch.AsReadOnly();

				Logger.Trace("Store not sended records, count: {0}", records.Count);

				try
				{
					// Uses the final-store token rather than the send token, so a
					// diversion-triggered cancel does not also stop records being saved.
					await _eventStorage.Store(records, _finalStoreCancellationTokenSource.Token).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
					// OperationCanceledException occurs when store operation is interrupted (or invoked,
					// which is possible) during final send/store flow execution.
					// Different netwroks may behave differently.
					// Generally, if this happen there is nothing need to be done.
					Logger.Trace("Soring events data operation canceled.");
				}
			}

			// Only exceptions of the four caught types reach this point; any other exception
			// propagates before the store step.
			return false;
		}

		/// <summary>
		/// 	Sends specified batch.
		/// </summary>
		/// <param name="batch">
		/// 	Batch to send
		/// </param>
		/// <param name="token">
		///   Cancellation token that signals a need to interrupt operation execution.
		/// </param>
		/// <returns>
		/// Returns a <see cref="Task"/> that represents a asynchronous operation.
		/// </returns>
		/// 
		/// <exception cref="HttpChannelException">
		/// HTTP channel is missed or disposed.
		/// </exception>
		/// <exception cref="HttpChannelException">
		/// Received a non-success status code in the invoke operation result.
		/// </exception>
		/// <exception cref="TimeoutException">
		/// Sending data to remote host is timeout.
		/// </exception>
		/// <exception cref="HttpRequestException">
		/// Request operation is failed.
		/// </exception>
		private async Task UnsafeSendBatch([NotNull] IBatch batch, CancellationToken token)
		{
			// Attempts are counted before sending, so a failed send still uses up one of the
			// MaxSendAttempts.
			var now = DateTime.Now;

			batch.ForEach(record =>
				{
					record.LastSendAttempt = now;
					record.SendAttempts += 1;
				}
			);

			using (HttpContent content = await CreateContent(batch).ConfigureAwait(false))
			{

				using (HttpChannelRequest request = _httpChannel.CreateRequest(HttpMethod.Post, _relativeApiUrl, content))
				{
					if (Logger.IsTraceEnabled)
					{
						Logger.Trace("Sending events data ({0} bytes) to {1}", content.Headers.ContentLength, request.AbsoluteUri);
					}

					// Client timestamp in Unix milliseconds, formatted with InvariantCulture so
					// that it is always plain digits.
					request.WithHeader("X-AF-CLIENT-TS", DateTime.UtcNow.ToUnixTimeMilliseconds().ToString(InvariantCulture));

					// Invoking the pending request
					using (HttpChannelResponse response = await request.Invoke(token).ConfigureAwait(false))
					{
						// Verify that the remote host accepted the events instruction
						response.EnsureSuccessStatusCode();

						Logger.Trace("Events data sent successfully: {0}", response.Metadata);
					}
				}
			}
		}

		/// <summary>
		/// 	Creates a content that represents a event data and ready for sending.
		/// </summary>
		/// <param name="batch">
		/// 	Batch of data to prepare to send.
		/// </param>
		/// <returns>
		/// 	A task representing the asynchronous operation.
		/// </returns>
		[NotNull][ItemNotNull]
		private async Task<HttpContent> CreateContent([NotNull] IBatch batch)
		{
			var stream = new MemoryStream();

			await _batchAdapterFactory.CreateStreamAdapter(stream, false).WriteBatch(batch).ConfigureAwait(false);

			// Rewinds so that StreamContent reads the batch from the start rather than from its
			// end.
			stream.Position = 0;

			var content = new StreamContent(stream)
			              {
				              Headers =
				              {
					              ContentType = MediaType.OctetStream
				              }
			              };

			return content;
		}

		/// <summary>
		/// 	Retained event data.
		/// </summary>
		/// <param name="amount">
		/// The amount of elements to retain.
		/// </param>
		/// <param name="token">
		///   Cancellation token that signals a need to interrupt operation execution.
		/// </param>
		/// <returns>
		/// 	A task representing the asynchronous operation.
		/// </returns>
		[NotNull]
		private async Task<IList<EventRecord>> Retent(int amount, CancellationToken token)
		{
			DateTime now = DateTime.Now;
			(TimeSpan longevity, int maxSendAttempts) = _distributionPolicy;

			// A record stays eligible while When plus Longevity has not passed and its attempts
			// are below the maximum; e.g. when a one-day longevity is set, a record from two days
			// ago is skipped.
			IEnumerable<EventRecord> records = await _eventStorage.Retrieve(
				x => ((x.When + longevity) >= now) && (x.SendAttempts < maxSendAttempts),
				amount,
				token).ConfigureAwait(false);

			// The result is copied into an immutable list so that later changes to the storage's
			// list do not affect it.
			ImmutableList<EventRecord> result = records.ToImmutableList();

			return result;
		}

		private async ValueTask WaitSending()
		{
			Logger.Trace(nameof(WaitSending));

			// Takes the send source away so that any Receive that starts later runs without a
			// cancellable token and diversion handling no longer affects it.
			CancellationTokenSource sendCancellation = Interlocked.Exchange(ref _cancellationTokenSource, null);

			try
			{
				Task sendTask = _eventsPipeline.Completion;

				// If sending task isn't completed or failed in FinalSendingTimeout, then it's have to request cancellation
				if (!ReferenceEquals(await Task.WhenAny(sendTask, Task.Delay(FinalSendingTimeout)).ConfigureAwait(false), sendTask))
				{
					Logger.Trace("{0}: send timeout.", nameof(WaitSending));
					sendCancellation?.Cancel();

					// If store task isn't completed or failed in FinalStoreTimeout, then it's have to request cancellation
					if (!ReferenceEquals(await Task.WhenAny(sendTask, Task.Delay(FinalStoreTimeout)).ConfigureAwait(false), sendTask))
					{
						Logger.Trace("{0}: store timeout.", nameof(WaitSending));
						// Stops only the store step, after sending had its 3 seconds and a further
						// second to finish.
						_finalStoreCancellationTokenSource.Cancel();
					}
				}
			}
			finally
			{
				// Disposed even on the normal path, so Store calls made afterwards with its token
				// may throw.
				_finalStoreCancellationTokenSource.Dispose();
				sendCancellation?.Dispose();
			}
		}
	}
}
