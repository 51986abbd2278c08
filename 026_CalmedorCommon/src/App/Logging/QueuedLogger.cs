/*
 * Logs named messages by passing each entry to the LoggerWorker registered for the current caller
 * key. Until such a worker exists, entries wait in one static queue that every instance shares.
 * The first write that finds a worker empties that queue before sending its own entry, so the
 * order is kept. Sub-loggers get numbered names from a static counter.
 */
using Calmedor.ComLib;
using Calmedor.Common.Logging;
using System;
using System.Collections.Concurrent;
using System.Text;

namespace App.Logging
{
  [Obsolete("Don't use it directly. Use factory instead.")]
  class QueuedLogger : ILogger
  {
    private static readonly ConcurrentQueue<LogEntry> pendingEntries;

    private readonly string loggerName;

    public string Name => loggerName;

    /// <summary>
    /// Held as object and cast on each write; it stays null until LoggerWorkers has a worker for
    /// the current key, and is looked up again on every write while null.
    /// </summary>
    private object worker;

    private static int subLoggerCounter;


    public QueuedLogger(string name)
    {
      loggerName = name ??
                  throw new ArgumentNullException(nameof(name));
      worker = LoggerWorkers.Get();
    }

    public void Debug(string message)
    {
      WriteEntry(message, LogLevel.Debug);
    }

    public void Info(string message)
    {
      WriteEntry(message, LogLevel.Info);
    }

    public void Warn(string message)
    {
      WriteEntry(message, LogLevel.Warning);
    }

    public void Error(string message, System.Exception exception = null)
    {
      StringBuilder builder = new StringBuilder(message);
      if (exception != null)
      {
        builder.AppendLine();
        builder.AppendLine(exception.ToString());
        // Exception.Data pairs follow the exception text, one "key = value" per line.
        if (exception.Data.Count > 0)
        {
          builder.AppendLine("Exception Data");
          foreach (System.Collections.DictionaryEntry entry in exception.Data)
          {
            builder.AppendLine(string.Format("{0} = {1}", entry.Key, entry.Value));
          }
        }
      }
      WriteEntry(builder.ToString(), LogLevel.Error);
    }

    public IDisposableLogger GetSubLogger(string name)
    {
      // Example: parent Name "Main", the counter reaching 3 and name "Load" give "Main > 3
      // [Load]". The counter is static, so the numbers differ across all loggers.
      return
       new
         SubLoggers.
         SubLogger(string.Format
          ("{0} > {1} [{2}]",
           Name,
           System.Threading.Interlocked.Increment(ref subLoggerCounter),
           name));
    }

    private void WriteEntry(string message, LogLevel level)
    {
      var entry =
        new LogEntry {Message = message, Level = level, LoggerName = Name};
      if (worker == null)
        worker = LoggerWorkers.Get();
      var loggerWorker = (LoggerWorker)worker;
      if (loggerWorker == null)
      {
        pendingEntries.Enqueue(entry);
        return;
      }
      LogEntry pendingEntry;
      // Entries queued earlier by any logger go out first, so they come before the current one.
      while (pendingEntries.TryDequeue(out pendingEntry))
      {
        loggerWorker.LogMessage(pendingEntry);
      }
      loggerWorker.LogMessage(entry);
    }

    static QueuedLogger()
    {
      pendingEntries =
        new ConcurrentQueue<LogEntry>();
    }
  }
}
