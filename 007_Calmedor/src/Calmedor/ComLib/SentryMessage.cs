namespace Calmedor.ComLib;

using System;
using System.Collections.Generic;

/// <summary>
/// One report queued for Sentry; EventId is filled in once the report has been sent.
/// </summary>
public class SentryMessage
{
    public Exception Exception { get; set; }
    public string Message { get; set; }
    public LogLevel Level { get; set; }
    public Dictionary<string, string> Extra { get; set; }
    public IList<string> Fingerprint { get; set; }
    public string EventId { get; set; }
}
