using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calmedor.ComLib;
using IpRangeUtilities;
using TrafficMonitoring;
using Xunit;

namespace Calmedor.VpnLib.Tests
{
    public class TrafficAndRangeTests
    {
        /// <summary>
        /// Byte totals read one after the other; a null reading fails.
        /// </summary>
        private sealed class Counter : TrafficCounter
        {
            private readonly Queue<long?[]> readings;
            private long[] last;

            public Counter(params long?[][] readings)
            {
                this.readings = new Queue<long?[]>(readings);
            }

            public long GetTotalIn()
            {
                lock (readings)
                {
                    var next = readings.Count > 0 ? readings.Dequeue() : null;
                    if (next != null && next[0] == null)
                        throw new InvalidOperationException("counter not ready");
                    if (next != null)
                        last = new[] { next[0].Value, next[1].Value };
                    return last[0];
                }
            }

            public long GetTotalOut() => last[1];
        }

        [Fact]
        public async Task Traffic_watcher_reports_growth_and_totals_from_the_first_reading()
        {
            var counter = new Counter(new long?[] { 1000, 500 }, new long?[] { null, null }, new long?[] { 1500, 700 }, new long?[] { 1800, 900 });
            var updates = new BlockingCollection<TrafficInfo>();
            var watcher = TrafficWatcher.Start(counter, new TrafficMonitorParams { Interval = 20, CurrentTrafficIn = 200 }, out Task task);
            watcher.TrafficUpdated += (sender, info) => updates.Add(info);
            int stops = 0;
            watcher.Stopped += (sender, e) => stops++;

            Assert.True(updates.TryTake(out TrafficInfo first, 5000));
            Assert.True(updates.TryTake(out TrafficInfo second, 5000));
            Assert.Equal(0, stops);
            watcher.Dispose();

            Assert.Equal(new ulong[] { 500, 200, 700, 200 }, new[] { first.AddedTrafficSinceLastUpdateIn, first.AddedTrafficSinceLastUpdateOut, first.CurrentTrafficIn, first.CurrentTrafficOut });
            Assert.Equal(new ulong[] { 300, 200, 1000, 400 }, new[] { second.AddedTrafficSinceLastUpdateIn, second.AddedTrafficSinceLastUpdateOut, second.CurrentTrafficIn, second.CurrentTrafficOut });
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            Assert.Equal(1, stops);
        }

        [Fact]
        public void Ip_range_is_cut_into_networks()
        {
            Assert.Equal(new[] { "10.0.0.1/32", "10.0.0.2/31", "10.0.0.4/31", "10.0.0.6/32" }, IpRangeHelper.GetIpRange("10.0.0.1", "10.0.0.6"));
            Assert.Equal(new[] { "10.1.0.0/16" }, IpRangeHelper.GetIpRange("10.1.0.0", "10.1.255.255"));
        }
    }
}
