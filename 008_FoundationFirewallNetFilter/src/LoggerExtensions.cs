/*
 * Extension methods that pass error and trace messages to an NLog logger only in DEBUG builds;
 * because of Conditional("DEBUG"), calls to them, including evaluation of their arguments, are
 * removed from every other build.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;
using NLog;

namespace Foundation.Firewall.NetFilter
{
    internal static class LoggerExtensions
    {       
        [Conditional("DEBUG")]
        public static void DebugError(this ILogger logger, Exception exception, IFormatProvider formatProvider, string message, params object[] args)
        {
            // The null-conditional call lets a null logger pass silently; otherwise the message is
            // formatted with the given provider and logged at Error level with the exception.
            logger?.Error(exception, formatProvider, message, args);
        }

        [Conditional("DEBUG")]
        public static void DebugError(this ILogger logger, Exception exception, [NotNull] string message, [NotNull] params object[] args)
        {
           
        }
        [Conditional("DEBUG")]
        public static void DebugTrace(this ILogger logger, IFormatProvider formatProvider, string message, params object[] args)
        { 
            // Same null handling as above, logged at Trace level.
            logger?.Trace(formatProvider,message,args);
        }

        [Conditional("DEBUG")]
        public static void DebugTrace(this ILogger logger, [NotNull] string message, [NotNull] params object[] args)
        {

        }               
    }
}
