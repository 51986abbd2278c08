/*
 * Keeps one LoggerWorker per key in a static concurrent dictionary. The key is the Windows
 * identity name of the current WCF caller, else DefaultKey, else an empty string.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;

namespace Calmedor.Common.Logging
{
  public abstract class LoggerWorkers
  {
	  private static string defaultKey;

	  public static string DefaultKey
	  {
			get
			{
				return defaultKey;
			}
			set
			{
				defaultKey = value;
			}
	  }



	  public static LoggerWorker Get()
    {
      if (workers.TryGetValue(GetKey(), out var worker))
        return worker;

      return null;
    }

    /// <summary>
    /// The factory runs only when no worker is stored for the current key, and its result is stored
    /// under that key.
    /// </summary>
    public static LoggerWorker GetOrAdd(Func<LoggerWorker> factory)
    {
      var worker = Get();
      if (worker == null)
      {
        worker = factory();
        workers[GetKey()] = worker;
      }

      return worker;
    }

    static string GetKey()
    {
      // Outside a WCF operation, the null-conditional chain gives null, so DefaultKey is used.
      return
        SafeRunner.Catch(() => OperationContext.Current?.ServiceSecurityContext?.WindowsIdentity?.Name, (string)null)
        ?? DefaultKey
        ?? string.Empty;
    }

    private static readonly IDictionary<string, LoggerWorker>
      workers = new ConcurrentDictionary<string, LoggerWorker>();

  }
}
