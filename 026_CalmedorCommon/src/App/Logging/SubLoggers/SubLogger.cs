/*
 * A QueuedLogger that writes a Debug "Start" entry when created and "END" when disposed, marking a
 * scope.
 */
using System;
using App.Logging;
using Calmedor.Common.Logging;

namespace App.Logging.SubLoggers
{
  [Obsolete("Don't use it directly. Use factory instead.")]
  class SubLogger : QueuedLogger, IDisposableLogger
  {
    public SubLogger(string name)
      : base(name)
    {
      Debug("Start");
    }

    public void Dispose()
    {
      Debug("END");
    }
  }
}
