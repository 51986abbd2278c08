using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Calmedor.Common.Logging;
using Calmedor.Common.Sentry;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calmedor.Common.Tests
{
    /// <summary>
    /// A loopback error-reporting server that answers every report with one status code.
    /// </summary>
    internal sealed class LoopbackSentryServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LoopbackSentryServer(int status)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream))
                            body = reader.ReadToEnd();
                        Requests.Enqueue(context.Request.Url.AbsolutePath + " " + context.Request.Headers["X-Sentry-Auth"] + "\n" + body);
                        context.Response.StatusCode = status;
                        var answer = Encoding.UTF8.GetBytes(new JObject { ["id"] = JObject.Parse(body)["event_id"] }.ToString());
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public void WaitForRequests(int count)
        {
            for (var i = 0; i < 200 && Requests.Count < count; i++)
                Thread.Sleep(50);
            // Lets the logger finish handling the answer.
            Thread.Sleep(200);
        }

        public void Dispose() => listener.Close();
    }

    public class SentryTests : IDisposable
    {
        private readonly string backupFolder = Path.Combine(Path.GetTempPath(), "calmedor-sentry-" + Guid.NewGuid().ToString("N"));

        private static SentryLogger StartLogger(LoopbackSentryServer server)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GlobalConfig.json"),
                new JObject { ["SentryDsn"] = $"http://key@127.0.0.1:{server.Port}/42" }.ToString());
            return SentryLogger.Instance;
        }

        private string[] Backups => Directory.Exists(Path.Combine(backupFolder, "Logs"))
            ? Directory.GetFiles(Path.Combine(backupFolder, "Logs"))
            : new string[0];

        [Fact]
        public void Error_with_sentry_reports_the_exception_and_drops_its_backup()
        {
            using (var server = new LoopbackSentryServer(200))
            {
                StartLogger(server).InitBackupFolder(backupFolder);

                LoggerFactory.Get("Connect").ErrorWithSentry("tunnel failed", new InvalidOperationException("no route"));
                server.WaitForRequests(1);

                var request = Assert.Single(server.Requests);
                Assert.StartsWith("/api/42/store/ Sentry sentry_version=7", request);
                Assert.Contains("sentry_key=key", request);
                var packet = JObject.Parse(request.Substring(request.IndexOf('\n') + 1));
                Assert.Equal("tunnel failed", (string)packet["message"]["Message"]);
                Assert.Equal("System.InvalidOperationException", (string)packet["exception"][0]["type"]);
                Assert.NotNull(packet["extra"]["Calmedor.Service"]);
                Assert.Empty(Backups);
            }
        }

        [Theory]
        [InlineData(403, false)]
        [InlineData(500, true)]
        public void Refused_report_counts_as_delivered_and_a_failed_one_keeps_its_backup(int status, bool kept)
        {
            using (var server = new LoopbackSentryServer(status))
            {
                StartLogger(server).InitBackupFolder(backupFolder);

                SentryLogger.Instance.EnqueueException(new TimeoutException("slow"));
                server.WaitForRequests(1);

                // The flush timer's first tick may run late and retry a failed report once.
                Assert.InRange(server.Requests.Count, 1, kept ? 2 : 1);
                Assert.Equal(kept, Backups.Length == 1);
            }
        }

        [Fact]
        public void Report_kept_from_a_failed_send_goes_out_on_the_next_start()
        {
            using (var failing = new LoopbackSentryServer(500))
            {
                StartLogger(failing).InitBackupFolder(backupFolder);
                SentryLogger.Instance.EnqueueException(new TimeoutException("slow"), "first try");
                failing.WaitForRequests(1);
                SentryLogger.Instance.Dispose();
            }

            using (var server = new LoopbackSentryServer(200))
            {
                StartLogger(server).InitBackupFolder(backupFolder);
                server.WaitForRequests(1);

                Assert.Contains("first try", Assert.Single(server.Requests));
                Assert.False(Directory.Exists(Path.Combine(backupFolder, "Logs")));
            }
        }

        public void Dispose()
        {
            SentryLogger.Instance.Dispose();
        }
    }
}
