using System;

namespace Calmedor.Common.Logging
{
    /// <summary>
    /// How much a scoped logger writes.
    /// </summary>
    internal enum LoggingLevel
    {
        /// <summary>Everything, including the start and end of the scope.</summary>
        Verbose
    }

    internal static class DisposableLoggerExtensions
    {
        /// <summary>
        /// A logger for one scope, named after the given one; disposing it ends the scope.
        /// </summary>
        public static IDisposableLogger Disposable(this ILogger logger, string name, LoggingLevel level)
        {
            return logger.GetSubLogger(name);
        }
    }
}
