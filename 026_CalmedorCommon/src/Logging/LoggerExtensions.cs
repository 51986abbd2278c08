/*
 * Sends one error to two sinks: the given logger first, then the shared SentryLogger queue.
 */
using Calmedor.Common.Sentry;
using Calmedor.ComLib;
using SharpRaven.Data;
using System;
using System.Collections.Generic;

namespace Calmedor.Common.Logging
{
    public static class LoggerExtensions
    {
        public static void ErrorWithSentry(this ILogger logger, string message, Exception exception = null, Dictionary<string, string> tags = null, IList<string> fingerprints = null)
        {
            logger.Error(message, exception);
            // Exception, tags and fingerprints may stay null and are forwarded as given, always at
            // LogLevel.Exception.
            SentryLogger.Instance.PrepareAndQueueSentryMessage(exception, message, LogLevel.Exception, tags, fingerprints);
        }
    }
}
