using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using SharpRaven;
using SharpRaven.Data;

namespace BraroTor.Common
{
    /// <summary>
    /// Queues crash reports and sends them on a background thread to the DSN that "SentryDsn" in
    /// GlobalConfig.json beside the program names.
    /// </summary>
    public class SentryLogger
    {
        private static readonly SentryLogger _me = new SentryLogger();

        private readonly BlockingCollection<KeyValuePair<Exception, Func<Exception, IDictionary<string, string>>>> _queue =
            new BlockingCollection<KeyValuePair<Exception, Func<Exception, IDictionary<string, string>>>>();
        private readonly object _sync = new object();
        private Thread _worker;
        private bool _initialized;

        public static SentryLogger Me
        {
            get { return _me; }
        }

        /// <summary>
        /// Raised on the sending thread when a report could not be prepared or sent.
        /// </summary>
        public event Action<Exception> OnSentryExceptionOccurred;

        /// <summary>
        /// Reports every exception that reaches the top of a thread of this process. A second call
        /// does nothing.
        /// </summary>
        public void Init()
        {
            lock (_sync)
            {
                if (_initialized) return;
                _initialized = true;
            }
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                var exc = e.ExceptionObject as Exception;
                if (exc != null) QueueException(exc);
            };
            EnsureWorker();
        }

        public void QueueException(Exception exception)
        {
            QueueException(exception, null);
        }

        /// <summary>
        /// prepareData is run on the sending thread; its pairs are sent with the exception.
        /// </summary>
        public void QueueException(Exception exception, Func<Exception, IDictionary<string, string>> prepareData)
        {
            if (exception == null) return;
            _queue.Add(new KeyValuePair<Exception, Func<Exception, IDictionary<string, string>>>(exception, prepareData));
            EnsureWorker();
        }

        public static IDictionary<string, string> PrepareDataForSentryForException(Exception exc, string version)
        {
            return new Dictionary<string, string>
            {
                { "Version", version },
                { "OS", Environment.OSVersion.ToString() },
                { "CLR", Environment.Version.ToString() },
                { "Is64BitProcess", Environment.Is64BitProcess.ToString() },
                { "ExceptionType", exc.GetType().FullName }
            };
        }

        private void EnsureWorker()
        {
            lock (_sync)
            {
                if (_worker != null) return;
                _worker = new Thread(ProcessQueue) { IsBackground = true, Name = "SentryLogger" };
                _worker.Start();
            }
        }

        // The file is read for each report, so a changed DSN is used without a restart.
        private static string ReadDsn()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GlobalConfig.json");
            return File.Exists(path) ? (string)JObject.Parse(File.ReadAllText(path))["SentryDsn"] : null;
        }

        private void ProcessQueue()
        {
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                try
                {
                    IDictionary<string, string> data = item.Value != null ? item.Value(item.Key) : null;
                    var client = new RavenClient(ReadDsn());
                    var packet = new JsonPacketFactory().Create(client.CurrentDsn.ProjectID, new SentryEvent(item.Key) { Extra = data });
                    new Requester(packet, client).Request();
                }
                catch (Exception ex)
                {
                    var handler = OnSentryExceptionOccurred;
                    if (handler != null) handler(ex);
                }
            }
        }
    }
}
