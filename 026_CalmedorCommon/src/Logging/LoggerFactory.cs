/*
 * Creates named loggers through a replaceable static delegate, which by default builds a new
 * QueuedLogger per call.
 */
using System;
using App.Logging;

namespace Calmedor.Common.Logging
{
    public abstract class LoggerFactory
    {
        public static Func<string, ILogger> Creator { internal get; set; } =
            (loggerName) => new QueuedLogger(loggerName);

        public static ILogger Get(string name) => Creator(name);
    }
}
