using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common.Data;
using Foundation.Common.Web;
using Foundation.Tracking.Distribution;
using Foundation.Tracking.Distribution.Channel;
using Foundation.Tracking.Distribution.Events;
using Foundation.Tracking.Distribution.Storage;
using Xunit;

namespace Foundation.Tracking.Tests
{
    public class EventBacklogTests : IDisposable
    {
        private static readonly DistributionPolicy Policy = new DistributionPolicy
        {
            BatchLimit = 10, MaxSendAttempts = 5, MaxBufferQuiescence = TimeSpan.FromSeconds(30), Longevity = TimeSpan.FromDays(1)
        };

        private readonly string _path = Path.Combine(Path.GetTempPath(), "events-" + Guid.NewGuid().ToString("N") + ".dat");

        public void Dispose() => File.Delete(_path);

        private static EventBacklog Backlog(IEventStorage storage, Valuable<Bool> diverted = null) =>
            new EventBacklog(Policy, new HttpChannel(new Uri("http://127.0.0.1:9/"), new ChannelParameters()),
                ValueProvider.Create("client"), diverted ?? Valuable.Create(Bool.False), storage, new JsonLinesBatchAdapterFactory());

        /// <summary>
        /// Hands records out as the file storage does (a retrieved record leaves it) and honours the
        /// token; optionally the network changes (traffic becomes diverted) while it is read.
        /// </summary>
        private sealed class MemoryStorage : IEventStorage
        {
            public readonly List<EventRecord> Records = new List<EventRecord>();
            public Valuable<Bool> DivertOnRetrieve;
            public bool Unreadable;

            public ValueTask<IEnumerable<EventRecord>> Retrieve(int count, CancellationToken token) => Retrieve(null, count, token);

            public ValueTask<IEnumerable<EventRecord>> Retrieve(Predicate<EventRecord> filter, int count, CancellationToken token)
            {
                if (Unreadable)
                {
                    throw new IOException("events.dat is in use");
                }

                token.ThrowIfCancellationRequested();
                var taken = Records.Take(count).ToList();
                Records.RemoveRange(0, taken.Count);
                if (DivertOnRetrieve != null)
                {
                    DivertOnRetrieve.Value = Bool.True;
                }

                return new ValueTask<IEnumerable<EventRecord>>(taken.Where(x => filter == null || filter(x)).ToList());
            }

            public ValueTask Store(IEnumerable<EventRecord> records, CancellationToken token)
            {
                lock (Records)
                {
                    Records.AddRange(records);
                }

                return default;
            }
        }

        [Fact]
        public async Task Stored_events_retrieved_when_the_network_changes_are_stored_again()
        {
            var diverted = Valuable.Create(Bool.False);
            var storage = new MemoryStorage { DivertOnRetrieve = diverted };
            storage.Records.Add(new EventRecord(Encoding.UTF8.GetBytes("{\"event\":\"app_start\"}")));

            await Backlog(storage, diverted: diverted).Flush();

            Assert.Single(storage.Records);
        }

        [Fact]
        public async Task A_flush_after_a_failed_one_still_ends()
        {
            var backlog = Backlog(new MemoryStorage { Unreadable = true });

            await backlog.Flush();
            var second = backlog.Flush();

            Assert.Same(second, await Task.WhenAny(second, Task.Delay(TimeSpan.FromSeconds(5))));
        }

        /// <summary>
        /// Serializes as the program does, after a pause.
        /// </summary>
        private sealed class SlowSerializer : IEventSerializer
        {
            public byte[] SerializeEvent(TrackMetadata metadata)
            {
                Thread.Sleep(300);
                return new DefaultJsonEventSerializer().SerializeEvent(metadata);
            }
        }

        [Fact]
        public async Task A_flush_hands_on_the_events_written_before_it()
        {
            var storage = new MemoryStorage();
            var backlog = new EventBacklog(Policy, new HttpChannel(new Uri("http://127.0.0.1:9/"), new ChannelParameters()),
                ValueProvider.Create("client"), Valuable.Create(Bool.False), storage, new JsonLinesBatchAdapterFactory(), new SlowSerializer());

            await backlog.Write(new TrackMetadata("app_start", new Dictionary<string, object>()));
            await backlog.Flush();

            // The send fails (nothing listens), so the event is stored for later.
            Assert.Single(storage.Records);
        }

        private async Task<DefaultEventRecordSerializationStrategy> OpenStorage()
        {
            var strategy = new DefaultEventRecordSerializationStrategy(2000);
            await strategy.Initialize(truncate => new FileStream(_path, truncate ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read));
            return strategy;
        }

        [Fact]
        public async Task After_the_storage_is_compacted_a_restart_returns_each_kept_record_once()
        {
            var when = new DateTime(2026, 1, 1);
            var kept = new List<int>();
            using (var strategy = await OpenStorage())
            {
                for (int i = 0; i < 40; i++)
                {
                    var discarded = await strategy.Store(new[] { new EventRecord(BitConverter.GetBytes(i).Concat(new byte[60]).ToArray(), when) }, CancellationToken.None);
                    kept.Add(i);
                    kept.RemoveAll(x => discarded.Any(d => BitConverter.ToInt32(d.What, 0) == x));
                }
            }

            using (var strategy = await OpenStorage())
            {
                var records = await strategy.Retrieve(1000, CancellationToken.None);
                Assert.Equal(kept, records.Select(x => BitConverter.ToInt32(x.What, 0)));
            }
        }
    }
}
