// Stand-in for SharpRaven's event model: SentryEvent, SentryMessage and ErrorLevel.
using System;
using System.Collections.Generic;
using SharpRaven.Data.Context;

namespace SharpRaven.Data
{
    public enum ErrorLevel
    {
        Error,
        Warning,
        Info,
        Debug
    }

    /// <summary>
    /// The text of an event; written to JSON as {"Message": text}.
    /// </summary>
    public class SentryMessage
    {
        public SentryMessage(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public static implicit operator SentryMessage(string message) => message == null ? null : new SentryMessage(message);
    }

    /// <summary>
    /// What happened: an exception and/or a message, its level, extra data and grouping.
    /// </summary>
    public class SentryEvent
    {
        public SentryEvent(Exception exception)
        {
            Exception = exception;
        }

        public SentryEvent(SentryMessage message)
        {
            Message = message;
        }

        public Exception Exception { get; }

        public SentryMessage Message { get; set; }

        public ErrorLevel Level { get; set; } = ErrorLevel.Error;

        public object Extra { get; set; }

        public IList<string> Fingerprint { get; } = new List<string>();

        public Contexts Contexts { get; } = new Contexts();
    }
}
