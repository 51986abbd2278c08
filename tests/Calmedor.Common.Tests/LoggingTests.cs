using System;
using System.IO;
using System.Linq;
using System.Threading;
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using Xunit;

namespace Calmedor.Common.Tests
{
    public class LoggingTests
    {
        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "calmedor-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string ReadLogs(string folder, string expected)
        {
            for (var i = 0; i < 100; i++)
            {
                var text = string.Concat(Directory.GetFiles(folder, "*.log").Select(f =>
                {
                    using (var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        return reader.ReadToEnd();
                }));
                if (text.Contains(expected))
                    return text;
                Thread.Sleep(50);
            }
            return string.Empty;
        }

        [Fact]
        public void Factory_logger_writes_through_the_worker_into_its_file()
        {
            var folder = NewFolder();
            var worker = LoggerWorkers.GetOrAdd(() =>
            {
                var w = new LoggerWorker(folder, "service", LogLevel.Debug);
                w.Start();
                return w;
            });
            Assert.Same(worker, LoggerWorkers.Get());

            var logger = LoggerFactory.Get("Main");
            logger.Info("connected");
            using (var sub = logger.GetSubLogger("Sync"))
                sub.Error("failed", new InvalidOperationException("reason"));

            var text = ReadLogs(folder, "END");

            Assert.Single(Directory.GetFiles(folder, "service-*.log"));
            Assert.Contains("[INF] [Main] connected", text);
            Assert.Matches(@"\[ERR\] \[Main > \d+ \[Sync\]\] failed", text);
            Assert.Contains("InvalidOperationException: reason", text);
            Assert.Matches(@"\[DBG\] \[Main > \d+ \[Sync\]\] Start", text);
        }

        [Fact]
        public void Worker_start_keeps_the_newest_logs()
        {
            var folder = NewFolder();
            for (var i = 0; i < 35; i++)
            {
                File.WriteAllText(Path.Combine(folder, $"old{i:D2}.log"), "");
                Thread.Sleep(20); // file times are kept per clock tick
            }

            using (var worker = new LoggerWorker(folder, "new", LogLevel.Debug))
                worker.Start();

            var names = Directory.GetFiles(folder, "*.log").Select(Path.GetFileName).ToList();
            Assert.Equal(32, names.Count);
            Assert.DoesNotContain("old03.log", names);
            Assert.Contains("old04.log", names);
        }

        [Fact]
        public void Worker_drops_lower_levels_and_publishes_batches_of_at_most_ten()
        {
            using (var worker = new LoggerWorker(NewFolder(), "batch", LogLevel.Warning))
            {
                var sizes = new System.Collections.Concurrent.ConcurrentQueue<int>();
                worker.MessagesLogged += (s, entries) => sizes.Enqueue(entries.Length);
                for (var i = 0; i < 25; i++)
                {
                    worker.LogMessage(new LogEntry { Message = "m" + i, Level = LogLevel.Warning });
                    worker.LogMessage(new LogEntry { Message = "dropped", Level = LogLevel.Info });
                }
                worker.Start();

                for (var i = 0; i < 100 && sizes.Sum() < 25; i++)
                    Thread.Sleep(50);

                Thread.Sleep(100);
                Assert.Equal(25, sizes.Sum());
                Assert.All(sizes, n => Assert.InRange(n, 1, 10));
            }
        }
    }
}
