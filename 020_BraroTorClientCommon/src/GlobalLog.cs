using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BraroTor.Client.Common.Services;
using ComLib;

namespace BraroTor.Client.Common
{
    /// <summary>
    /// The client's log. Entries go to the service's log, which sends every entry it takes (the
    /// service's own too) back to the client, where they are written to log.txt in the app-data
    /// folder. Without a service connection the client writes its entries there itself.
    /// </summary>
    public class GlobalLog
    {
        private const string LogFileName = "log.txt";
        private const string Sender = "client";
        private static readonly GlobalLog _instance = new GlobalLog();
        private readonly object _sync = new object();

        public static GlobalLog Instance
        {
            get { return _instance; }
        }

        public void WriteToLog(string message, LogLevel level = LogLevel.Info)
        {
            if (level == LogLevel.Debug && !GlobalInfo.IsDebugMode)
                return;

            var entry = new LogEntry { Message = message, Level = level, Time = DateTime.Now, Sender = Sender };
            var log = ServiceInterface.Instance.Log;
            if (log != null)
            {
                try
                {
                    log.LogMessage(entry);
                    return;
                }
                catch (Exception)
                {
                    // The service is gone: the entry is kept in the client's own file.
                }
            }
            Write(new[] { entry });
        }

        internal void Write(LogEntry[] entries)
        {
            var lines = entries.Select(e => string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", e.Time, e.Sender, e)).ToArray();
            lock (_sync)
            {
                try
                {
                    File.AppendAllLines(GlobalInfo.AppDataFolder + LogFileName, lines);
                }
                catch (Exception ex)
                {
                    foreach (var line in lines)
                        Trace.WriteLine(line);
                    Trace.WriteLine("Log file not writable: " + ex.Message);
                }
            }
        }
    }
}
