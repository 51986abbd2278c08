/*
 * Queues log entries and exceptions for delivery to Sentry through SharpRaven, and keeps each
 * built packet as a JSON file in a Logs folder so unsent events can be reloaded later. Callers
 * enqueue a message; EnqueueSentryMessage builds the packet, writes the backup file, puts the item
 * on the pending queue and sets the signal. A long-running task started by the private constructor
 * drains the pending queue and moves failed sends to a retry queue, which a 30-second timer
 * resends. A successful send deletes the item's backup file, and the folder too once it is empty.
 * InitBackupFolder must run before backups are written or reloaded, and Dispose stops the task and
 * timer and clears the singleton.
 */
using Calmedor.ComLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpRaven;
using SharpRaven.Data;
using SharpRaven.Data.Context;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SentryMessage = Calmedor.ComLib.SentryMessage;

namespace Calmedor.Common.Sentry
{
    public partial class SentryLogger : IDisposable
    {
        /// <summary>
        /// RavenClient subclass that splits packet creation from sending, so one packet can be
        /// stored on disk and sent later, possibly more than once.
        /// </summary>
        private readonly SentryRavenClient ravenClient;

        /// <summary>
        /// Items waiting for their first send attempt; filled by EnqueueSentryMessage and
        /// InitBackupFolder, drained by ProcessQueue.
        /// </summary>
        private readonly ConcurrentQueue<SentryQueueItem> pendingQueue;

        /// <summary>
        /// Items whose send returned no event id; ProcessQueue adds them and the flush timer
        /// retries them.
        /// </summary>
        private readonly ConcurrentQueue<SentryQueueItem> retryQueue;

        /// <summary>
        /// Null until InitBackupFolder runs; while it is null, enqueued messages are not written to
        /// disk.
        /// </summary>
        private string logsFolder;

        /// <summary>
        /// Set by enqueuing, InitBackupFolder and Dispose to wake ProcessQueue from its wait.
        /// </summary>
        private readonly ManualResetEventSlim queueSignal = new ManualResetEventSlim();

        private readonly CancellationTokenSource cancellationSource;

        /// <summary>
        /// Created lazily by Instance; Dispose sets it back to null, so the next Instance access
        /// builds a new logger.
        /// </summary>
        private static SentryLogger instance;

        /// <summary>
        /// True while OnFlushTimer is flushing, so a timer callback arriving during a flush returns
        /// at once.
        /// </summary>
        private bool isFlushing;

        private readonly Timer flushTimer;

        /// <summary>
        /// Supplies the value stored under "OsVersion" in exception extras; if it is left null,
        /// GetUserSettingsValue falls back to "0".
        /// </summary>
        private Func<string> onGetUserSettings;

        /// <summary>
        /// Set true by ProcessQueue just before it waits on an empty pending queue, and false once
        /// it starts draining.
        /// </summary>
        private bool isEmpty;

        public static SentryLogger Instance => instance ?? (instance = new SentryLogger());

        public Func<string> OnGetUserSettings
        {
            get => onGetUserSettings;
            set => onGetUserSettings = value;
        }

        /// <summary>
        /// Loads events from the backup folder and signals the background task.
        /// </summary>
        public void InitBackupFolder(string backupFolder)
        {
            if (backupFolder == null)
                throw new ArgumentNullException("backup");

            // Setting this also makes every later EnqueueSentryMessage call write a backup file.
            logsFolder = Path.Combine(backupFolder, "Logs");

            var di = new DirectoryInfo(logsFolder);
            if (di.Exists)
            {
                // The converter reads SharpRaven SentryMessage values from the stored JSON by
                // their "Message" property.
                var jobSettings = new JsonConverterCollection();
                jobSettings.Add(new SentryMessageConverter());

                foreach (var fi in di.EnumerateFiles())
                {
                    var fn = fi.FullName;
                    try
                    {
                        // A file that deserializes to null or throws is deleted, not retried, so a
                        // corrupt backup cannot block loading.
                        JsonPacket jp = JsonHelper.DeserializeFromFile<JsonPacket>(fn, jobSettings);
                        if (jp == null)
                        {
                            IOHelper.SafeDelete(fn);
                            continue;
                        }
                        var item = new SentryQueueItem();
                        // Reloaded items get a packet and file path but no SentryMessage, so
                        // SendQueueItem sets no EventId for them.
                        item.SetPacket(jp);
                        item.SetFilePath(fn);
                        pendingQueue.Enqueue(item);
                    }
                    catch (Exception)
                    {
                        IOHelper.SafeDelete(fn);
                    }
                }

                // Removes the folder if no files were left after loading.
                DeleteLogsFolderIfEmpty();
            }

            // Set even when nothing was loaded; ProcessQueue then finds the queue empty and waits
            // again.
            queueSignal.Set();
        }

        public bool IsEmpty
        {
            get => isEmpty;
            private set
            {
                if (isEmpty != value) isEmpty = value;
            }
        }

        private SentryLogger()
        {
            // Release is the executing assembly's file version, parsed and reformatted through
            // Version.
            ravenClient = new SentryRavenClient(Configuration.GlobalConfig.Get("SentryDsn"))
            {
                Release = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion).ToString()
            };
            retryQueue = new ConcurrentQueue<SentryQueueItem>();
            pendingQueue = new ConcurrentQueue<SentryQueueItem>();
            cancellationSource = new CancellationTokenSource();

            // Due time 0 runs the first flush immediately, then every 30,000 ms (30 seconds).
            flushTimer = new Timer(OnFlushTimer, null, 0, 30000);

            // The loop runs on its own long-running thread; the same token also breaks the Wait
            // inside ProcessQueue.
            Task.Factory.StartNew(ProcessQueue, cancellationSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void DeleteLogsFolderIfEmpty()
        {
            string path = logsFolder;

            if (path == null)
                return;

            var di = new DirectoryInfo(path);
            if (!di.Exists)
                return;

            // The folder is removed only when it holds no files; subdirectories are not counted.
            if (!di.EnumerateFiles().Any())
            {
                IOHelper.SafeDelete(di.FullName);
            }
        }

        private void ProcessQueue()
        {
            while (true)
            {
                try
                {
                    // Resetting before the emptiness check means an enqueue that lands after the
                    // check sets the signal again, so Wait returns instead of missing it.
                    queueSignal.Reset();

                    if (pendingQueue.IsEmpty)
                    {
                        IsEmpty = true;
                        // Blocks until Set or cancellation; cancellation throws
                        // OperationCanceledException, which ends the loop below.
                        queueSignal.Wait(cancellationSource.Token);
                    }
                }
                catch (Exception ex)
                {
                    // Both exceptions mean Dispose has run, so the loop ends quietly; any other
                    // exception escapes and ends the background task.
                    if (ex is OperationCanceledException || ex is ObjectDisposedException)
                    {
                        return;
                    }

                    throw;
                }

                IsEmpty = false;

                var messages = new List<SentryQueueItem>();

                // Items added during the drain are sent in this same pass.
                while (!pendingQueue.IsEmpty)
                {
                    SentryQueueItem item;
                    // A null event id means the send failed; the item keeps its backup file and is
                    // collected for retry.
                    if (pendingQueue.TryDequeue(out item) && SendQueueItem(item) == null)
                    {
                        messages.Add(item);
                    }
                }

                // Failed items join retryQueue only after the pass, so none is retried within the
                // same drain.
                foreach (var m in messages)
                {
                    retryQueue.Enqueue(m);
                }
            }
        }

        /// <summary>
        /// Values outside the four listed levels map to Debug.
        /// </summary>
        private static ErrorLevel ConvertLogLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    return ErrorLevel.Debug;
                case LogLevel.Info:
                    return ErrorLevel.Info;
                case LogLevel.Warning:
                    return ErrorLevel.Warning;
                case LogLevel.Error:
                    return ErrorLevel.Error;
                default:
                    return ErrorLevel.Debug;
            }
        }

        private static SentryEvent ToSentryEvent(SentryMessage message)
        {
            var r = new SentryEvent(message.Exception)
            {
                Message = message.Message,
                Level = ConvertLogLevel(message.Level),
                Extra = message.Extra
            };
            // Fingerprint values are appended one by one to the event's Fingerprint collection.
            if (message.Fingerprint != null)
                foreach (var x in message.Fingerprint)
                    r.Fingerprint.Add(x);
            return r;
        }

        /// <summary>
        /// Returns the event id, or null on failure. On success the backup file is deleted and the
        /// folder removed if empty; on failure the file stays for InitBackupFolder to reload. The
        /// message's EventId is set either way.
        /// </summary>
        private string SendQueueItem(SentryQueueItem item)
        {
            string EventId = ravenClient.SendPacket(item.GetPacket());

            if (item.GetMessage() != null)
                item.GetMessage().EventId = EventId;

            if (EventId != null)
            {
                IOHelper.SafeDelete(item.GetFilePath());
                DeleteLogsFolderIfEmpty();
            }

            return EventId;
        }

        /// <summary>
        /// Sends retry items one at a time and stops at the first failure, putting that item back
        /// at the tail. With A, B, C queued, A succeeds and B fails, leaving C, B for the next
        /// tick.
        /// </summary>
        private void FlushRetryQueue()
        {
            SentryQueueItem item;
            while (!retryQueue.IsEmpty)
            {
                if (!retryQueue.TryDequeue(out item))
                    continue;

                if (SendQueueItem(item) == null)
                {
                    retryQueue.Enqueue(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Gets current sentry contexts.
        /// </summary>
        public static Contexts GetContexts()
        {
            // Builds a throwaway event with an empty message only to read the contexts SharpRaven
            // fills in for a new event.
            return new SentryEvent(new SharpRaven.Data.SentryMessage("")).Contexts;
        }

        /// <summary>
        /// Enqueues a log entry to be captured by Sentry.
        /// </summary>
        public void EnqueueLogEntry(LogEntry logEntry, Dictionary<string, string> extra = null)
        {
            // Log entries carry no exception, so EnqueueSentryMessage adds no environment extras
            // for them.
            PrepareAndQueueSentryMessage(null, logEntry.Message, logEntry.Level, extra);
        }

        /// <summary>
        /// Enqueues an exception to be captured by Sentry.
        /// </summary>
        public void EnqueueException(Exception exception, string message = null, Dictionary<string, string> extra = null,
            IList<string> fingerprint = null)
        {
            // Exceptions are always queued at Error level.
            PrepareAndQueueSentryMessage(exception, message, LogLevel.Error, extra, fingerprint);
        }

        /// <summary>
        /// Enqueues a message to be captured by Sentry.
        /// </summary>
        /// <param name="message">Target message.</param>
        public void EnqueueSentryMessage(SentryMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("Message");
            }

            // Environment extras are added only for exceptions, and they overwrite caller extras
            // with the same keys.
            if (message.Exception != null)
            {
                if (message.Extra == null)
                    message.Extra = new Dictionary<string, string>();

                message.Extra["Calmedor.Service"] = MyAssembly.CalmeDorInfo.NewVersion;

                // "\\Network Service" is stripped from both configured paths before they are
                // stored.
                message.Extra["CurrentPath"] = Configuration.GlobalConfig.Get("current_path").Replace("\\Network Service", "");

                message.Extra["HostPath"] = Configuration.GlobalConfig.Get("conf_file").Replace("\\Network Service", "");

                message.Extra["CurrentCultureInfo"] = CultureInfo.CurrentCulture.Name;

                message.Extra["DisplayUICultureInfo"] = CultureInfo.CurrentUICulture.Name;

                message.Extra["InstalledUICultureInfo"] = CultureInfo.InstalledUICulture.Name;

                // Stored under "OsVersion", though the value comes from the OnGetUserSettings
                // callback.
                message.Extra["OsVersion"] = GetUserSettingsValue();
            }

            var item = new SentryQueueItem();
            item.SetMessage(message);
            // The packet is built once here and reused for the backup file and every send attempt.
            item.SetPacket(ravenClient.CreatePacket(ToSentryEvent(message)));

            var backupPath = logsFolder;

            if (backupPath != null)
            {
                var di = new DirectoryInfo(backupPath);
                if (!di.Exists)
                {
                    di.Create();
                }

                // Each backup file is named with a new GUID in "N" format (32 hex digits, no
                // hyphens) and has no extension.
                var filename = Path.Combine(backupPath, Guid.NewGuid().ToString("N"));
                item.SetFilePath(filename);

                // Written before queuing, so the event is on disk before any send attempt.
                JsonHelper.SerializeToFile(item.GetPacket(), item.GetFilePath());
            }

            pendingQueue.Enqueue(item);
            queueSignal.Set();
        }

        private static string GetMemoryUsageMb(string instanceName)
        {
            String r;
            try
            {
                var c = new PerformanceCounter("Memory", "Available MBytes", instanceName);
                try
                {
                    // The counter value is divided by 1048576 and rounded by Convert.ToInt32; any
                    // failure creating or reading the counter gives "0".
                    r = Convert.ToInt32(c.NextValue() / 1048576F).ToString(CultureInfo.InvariantCulture); // NextValue / (1024.0 * 1024.0)
                }
                finally
                {
                    if (c != null)
                        c.Dispose();
                }
            }
            catch (Exception)
            {
                r = "0";
            }
            return r;
        }

        private string GetUserSettingsValue()
        {
            String r;
            try
            {
                // A null result, or any exception (including one from a null callback), gives "0".
                r = (OnGetUserSettings.Invoke() ?? "0");
            }
            catch (Exception)
            {
                r = "0";
            }
            return r;
        }

        /// <summary>
        /// Prepares a Sentry message from the supplied parameters.
        /// </summary>
        public void PrepareAndQueueSentryMessage(Exception exception, string text, LogLevel level,
            Dictionary<string, string> extra = null, IList<string> fingerprint = null)
        {
            // Only packs the arguments; EnqueueSentryMessage adds extras, writes the backup and
            // queues it.
            var message = new SentryMessage
            {
                Exception = exception,
                Message = text,
                Level = level,
                Extra = extra,
                Fingerprint = fingerprint
            };

            EnqueueSentryMessage(message);
        }

        /// <summary>
        /// Stops the background task and releases its resources.
        /// </summary>
        public void Dispose()
        {
            // The signal is set and the token cancelled before both are disposed, so ProcessQueue
            // leaves its wait and its next wait or reset throws an exception the loop treats as
            // shutdown.
            queueSignal.Set();

            cancellationSource.Cancel();
            queueSignal.Dispose();
            cancellationSource.Dispose();

            flushTimer.Dispose();

            // Lets Instance create a fresh logger after disposal.
            instance = null;
        }

        private void OnFlushTimer(object state)
        {
            if (isFlushing)
                return;

            try
            {
                // Reset in finally, so a throwing send does not block later flushes.
                isFlushing = true;

                FlushRetryQueue();
            }
            finally
            {
                isFlushing = false;
            }
        }

        /// <summary>
        /// Pairs a packet with its backup path and, for newly enqueued messages, the original
        /// SentryMessage.
        /// </summary>
        private class SentryQueueItem
        {
            public JsonPacket GetPacket()
            {
                return packet;
            }

            public void SetPacket(JsonPacket value)
            {
                packet = value;
            }

            public string GetFilePath()
            {
                return filePath;
            }

            public void SetFilePath(string value)
            {
                if (filePath != value) filePath = value;
            }

            public SentryMessage GetMessage()
            {
                return message;
            }

            public void SetMessage(SentryMessage value)
            {
                if (message != value) message = value;
            }

            private JsonPacket packet;

            private string filePath;

            private SentryMessage message;
        }

        private partial class SentryRavenClient : RavenClient
        {
            /// <summary>
            /// Builds a JsonPacket for the current DSN's project without sending it.
            /// </summary>
            public JsonPacket CreatePacket(SentryEvent sentryEvent)
            {
                if (sentryEvent == null)
                    throw new ArgumentNullException(nameof(sentryEvent));
                return packetFactory.Create(CurrentDsn.ProjectID, sentryEvent);
            }

            public string SendPacket(JsonPacket packet)
            {
                if (packet == null)
                    throw new ArgumentNullException(nameof(packet));
                return Send(packet);
            }

            /// <summary>
            /// Wraps the packet in a Requester, applies any BeforeSend hook, sets the device
            /// architecture from the runtime's OS architecture, then sends; any exception goes to
            /// HandleSendFailure.
            /// </summary>
            protected override string Send(JsonPacket packet)
            {
                Requester r = null;

                string EventId;
                try
                {
                    r = new Requester(packet, this);

                    if (BeforeSend != null)
                    {
                        r = BeforeSend(r);
                    }

                    r.Packet.Contexts.Device.Architecture = RuntimeInformation.OSArchitecture.ToString();

                    EventId = r.Request();
                }
                catch (Exception ex)
                {
                    EventId = HandleSendFailure(ex, r);
                }

                return EventId;
            }

            /// <summary>
            /// Only an HTTP 403 protocol error counts as delivered. It returns the packet's event
            /// id, so the item is dropped and its file deleted. Every other failure returns null,
            /// so the item is retried.
            /// </summary>
            private string HandleSendFailure(Exception exception, Requester requester)
            {
                var ex = exception as WebException;
                if (ex == null || ex.Status != WebExceptionStatus.ProtocolError)
                    return null;

                if (((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
                {
                    return requester.Packet.EventID;
                }

                return null;
            }

            static SentryRavenClient()
            {
                // One JsonPacketFactory is shared by all instances.
                packetFactory = new JsonPacketFactory();
            }

            private static readonly JsonPacketFactory packetFactory;
        }

        /// <summary>
        /// Read-only converter; writing throws NotSupportedException.
        /// </summary>
        private class SentryMessageConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Loads the JSON object and converts its "Message" string through SharpRaven's
                // conversion from string.
                return (SharpRaven.Data.SentryMessage)(string)JObject.Load(reader)["Message"];
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == (typeof(SharpRaven.Data.SentryMessage));
            }
        }
    }
}
