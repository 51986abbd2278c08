using System;
using System.Diagnostics;
using System.IO;
using ComLib;

namespace vpnlib
{
    /// <summary>
    /// The service's log. Lines go to service.log in Configuration.AppDataFolder once that is set,
    /// and to the trace listeners before. flush writes the line through at once; without it lines
    /// may wait in the buffer until a later flush or Dispose.
    /// </summary>
    public static class GlobalLog
    {
        private const string LogFileName = "service.log";
        private static readonly object _sync = new object();
        private static StreamWriter _writer;
        private static string _writerFolder;

        /// <summary>
        /// Raised for every entry once it is written, outside the log's lock: the service sends
        /// them to its log clients.
        /// </summary>
        public static event Action<LogEntry> MessageLogged;

        public static void LogMessage(string message)
        {
            LogMessage(message, LogLevel.Info, true);
        }

        public static void LogMessage(string message, LogLevel level)
        {
            LogMessage(message, level, true);
        }

        public static void LogMessage(string message, LogLevel level, bool flush)
        {
            Write(new LogEntry { Message = message, Level = level, Time = DateTime.Now, Sender = "vpnlib" }, flush);
        }

        /// <summary>
        /// Entries sent by the clients keep their own time and sender.
        /// </summary>
        public static void LogMessage(LogEntry entry)
        {
            if (entry == null) return;
            Write(entry, true);
        }

        public static void LogException(Exception exception, LogLevel level)
        {
            LogException(exception, level, true);
        }

        public static void LogException(Exception exception, LogLevel level, bool flush)
        {
            if (exception == null) return;
            LogMessage(exception.ToString(), level, flush);
        }

        /// <summary>
        /// Closes the log file; a later message opens it again.
        /// </summary>
        public static void Dispose()
        {
            lock (_sync)
            {
                CloseWriter();
            }
        }

        private static void Write(LogEntry entry, bool flush)
        {
            WriteEntry(entry, flush);
            var handler = MessageLogged;
            if (handler != null) handler(entry);
        }

        private static void WriteEntry(LogEntry entry, bool flush)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", entry.Time, entry.Sender, entry);
            lock (_sync)
            {
                try
                {
                    string folder = Configuration.AppDataFolder;
                    if (folder != _writerFolder)
                    {
                        CloseWriter();
                        if (folder != null)
                            _writer = new StreamWriter(Path.Combine(folder, LogFileName), true);
                        _writerFolder = folder;
                    }
                    if (_writer == null)
                    {
                        Trace.WriteLine(line);
                        return;
                    }
                    _writer.WriteLine(line);
                    if (flush) _writer.Flush();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(line);
                    Trace.WriteLine("Log file not writable: " + ex.Message);
                }
            }
        }

        private static void CloseWriter()
        {
            if (_writer != null)
                _writer.Dispose();
            _writer = null;
            _writerFolder = null;
        }
    }
}
