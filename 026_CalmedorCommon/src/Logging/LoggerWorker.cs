/*
 * LoggerWorker takes log entries from any thread and writes them, one line each, to a new file on
 * a dedicated long-running task. LogMessage drops entries below the level threshold, queues the
 * rest and sets an event. ProcessQueue waits on that event, drains the queue through WriteItem and
 * hands the written entries to LogBatch. LogBatch flushes the file and raises MessagesLogged in
 * groups of at most ten. Start must run before anything is written. Dispose cancels the loop and
 * closes the file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calmedor.ComLib;

namespace Calmedor.Common.Logging;

[SuppressMessage("ReSharper", "MethodSupportsCancellation")]
[SuppressMessage("ReSharper", "AsyncVoidLambda")]
public class LoggerWorker : IDisposable
{
    private readonly ConcurrentQueue<LogEntry> _messageQueue;
    private readonly ManualResetEventSlim _messageReceived;
    private readonly CancellationTokenSource _stopCts;
    private readonly string _logFolder;
    private readonly string _logFilenamePrefix;
    private readonly LogLevel _maximumLogLevel;
    private bool _disposed;
    private bool _started;

    public event EventHandler<LogEntry[]>? MessagesLogged;

    public LoggerWorker(string logFolder, string logFilenamePrefix, LogLevel maximumLogLevel)
    {
        _messageReceived = new ManualResetEventSlim();
        _messageQueue = new ConcurrentQueue<LogEntry>();
        _stopCts = new CancellationTokenSource();

        _maximumLogLevel = maximumLogLevel;
        _logFilenamePrefix = logFilenamePrefix;

        // The discard only forces the check, so a relative folder throws ArgumentException before
        // any field is set.
        _ = (Path.IsPathRooted(logFolder) ? true : throw new ArgumentException("Log folder folder path must be absolute", nameof(logFolder)))!;
        _logFolder = logFolder;
    }

    public void Start()
    {
        if (_started)
        {
            return;
        }

        _started = true;

        DirectoryInfo directory = new(_logFolder);
        if (!directory.Exists)
        {
            directory.Create();
        }

        // Cleanup existing log file(s) if more than 30
        var oldLogs = directory.EnumerateFiles("*.log").OrderByDescending(x => x.CreationTimeUtc).ToList();
        // The list is newest first, so the loop deletes from the oldest down to index 31 and keeps
        // 31 files. With 35 files it deletes indices 34 to 31. It stops at the first delete that
        // fails.
        for (var i = oldLogs.Count - 1; i > 30; i--)
        {
            try
            {
                File.Delete(oldLogs[i].FullName);
            }
            catch (Exception)
            {
                break;
            }
        }

        // CreateNew throws IOException when the name already exists, so the loop retries with a
        // fresh timestamp until it gets a file of its own.
        while (_logWriter == null)
        {
            var timestamp = DateTime.Now.ToFileTimeUtc();
            var logFilename = Path.Combine(_logFolder, $"{_logFilenamePrefix}-{timestamp}.log");

            try
            {
                _logWriter = new StreamWriter(new FileStream(logFilename, FileMode.CreateNew, FileAccess.Write, FileShare.Read));
            }
            catch (IOException)
            {
            }
        }

        // The token only prevents the task from starting if Dispose has already cancelled; the
        // running loop sees cancellation through Wait.
        Task.Factory.StartNew(ProcessQueue, _stopCts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

    private StreamWriter? _logWriter;

    public void LogMessage(LogEntry logEntry)
    {
        if (_disposed)
        {
            return;
        }

        // An entry whose Level compares lower than _maximumLogLevel is dropped.
        if (logEntry.Level < _maximumLogLevel)
        {
            return;
        }

        _messageQueue.Enqueue(logEntry);
        _messageReceived.Set();
    }

    private void ProcessQueue()
    {
        LogBatch batch = new() { Owner = this, Entries = new List<LogEntry>() };
        try
        {
            while (true)
            {
                // The reset comes before the emptiness check. A Set from LogMessage that lands
                // after the check still releases Wait, so no entry is left waiting.
                this._messageReceived.Reset();
                if (this._messageQueue.IsEmpty)
                {
                    // When Dispose cancels, this throws OperationCanceledException, which ends the
                    // loop through the catch below.
                    this._messageReceived.Wait(this._stopCts.Token);
                }

                while (!this._messageQueue.IsEmpty)
                {
                    WriteItem item = new() { Batch = batch };
                    if (!this._messageQueue.TryDequeue(out item.Entry))
                    {
                        continue;
                    }

                    // The entry joins the batch even if its write failed inside SafeRunner.Catch.
                    SafeRunner.Catch(new Action(item.WriteEntry));
                    batch.Entries.Add(item.Entry);
                    // During a long drain a batch is published every ten entries. Whatever remains
                    // is published once the queue is empty.
                    if (batch.Entries.Count == 10)
                    {
                        batch.Publish();
                    }
                }

                if (batch.Entries.Count != 0)
                {
                    batch.Publish();
                }
            }
        }
        catch (Exception ex)
        {
            // Cancellation or disposal ends the worker quietly. Any other exception is rethrown
            // and faults the task.
            if (ex is OperationCanceledException or ObjectDisposedException)
            {
                return;
            }

            throw;
        }
    }

    private void OnMessagesLogged(LogEntry[] entries)
    {
        MessagesLogged?.Invoke(this, entries);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        // Setting the flag first stops new entries from being queued. Cancelling then wakes the
        // worker.
        _disposed = true;
        _stopCts.Cancel();
        _logWriter?.Flush();
        _logWriter?.Dispose();
        _messageReceived.Dispose();
        _stopCts.Dispose();
    }

    private sealed class LogBatch
    {
        public LoggerWorker Owner = null!;
        public List<LogEntry> Entries = null!;

        [SuppressMessage("ReSharper", "AccessToDisposedClosure")]
        internal void Publish()
        {
            // Handlers receive a copy of the list, so clearing it afterwards leaves their array
            // intact.
            SafeRunner.Catch(new Action(FlushWriter));
            Owner.OnMessagesLogged(Entries.ToArray());
            Entries.Clear();
        }

        internal void FlushWriter()
        {
            Owner._logWriter!.Flush();
        }
    }

    private sealed class WriteItem
    {
        public LogEntry Entry = null!;
        public LogBatch Batch = null!;

        [SuppressMessage("ReSharper", "AccessToDisposedClosure")]
        internal void WriteEntry()
        {
            Batch.Owner._logWriter!.WriteLine(Entry.ToString());
        }
    }
}
