/*
 * Serializable log record with a timestamp, level, logger name and message. ToString builds one
 * text line: the UTC time with milliseconds, a short level tag, the logger name in brackets when
 * present, then the message.
 */
namespace Calmedor.ComLib;

using System;
using System.Runtime.Serialization;
using System.Text;

[DataContract]
public class LogEntry
{
    public LogEntry()
    {
        // Stamped with local time at construction; ToString converts it to UTC.
        DateTime = DateTime.Now;
    }

    [DataMember] public DateTime DateTime { get; set; }
    [DataMember] public string Message { get; set; }
    [DataMember] public LogLevel Level { get; set; }
    [DataMember] public string LoggerName { get; set; }

    public override string ToString()
    {
        var builder = new StringBuilder();

        // The format uses a colon, not a dot, before the three millisecond digits.
        builder.Append(DateTime.ToUniversalTime().ToString("MM/dd/yyyy HH:mm:ss:fff"));

        builder.AppendFormat(" [{0}]", LevelToString());

        // A blank logger name is dropped entirely, so the line has no empty brackets.
        if (!string.IsNullOrWhiteSpace(LoggerName))
            builder.AppendFormat(" [{0}]", LoggerName);

        builder.AppendFormat(" {0}", Message);

        // Trim removes the trailing space left when Message is null or empty.
        return builder.ToString().Trim();
    }

    private string LevelToString()
    {
        switch (Level)
        {
            case LogLevel.Debug: return "DBG";
            case LogLevel.Info: return "INF";
            case LogLevel.Warning: return "WRN";
            case LogLevel.Error: return "ERR";
            // Any level without a short code, such as Exception, falls back to the enum name.
            default: return Level.ToString();
        }
    }
}
