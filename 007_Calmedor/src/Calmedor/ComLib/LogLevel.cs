namespace Calmedor.ComLib;

/// <summary>
/// Order runs from least to most severe, with implicit values starting at zero.
/// </summary>
public enum LogLevel
{
    Debug,
    Info,
    Warning,
    Error,
    /// <summary>An error that is also reported to Sentry.</summary>
    Exception
}
