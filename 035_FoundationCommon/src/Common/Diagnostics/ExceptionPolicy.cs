using System;
using System.Diagnostics;

namespace Foundation.Common.Diagnostics
{
    /// <summary>
    /// Reports an exception that was handled but should not pass unnoticed: it is written to the
    /// trace listeners.
    /// </summary>
    public static class ExceptionPolicy
    {
        public static void ReportException(Exception exception)
        {
            if (exception != null)
            {
                Trace.TraceError("{0}", exception);
            }
        }
    }

    /// <summary>
    /// The chain of exception types from the outer exception to its innermost cause, e.g.
    /// "System.AggregateException/System.IO.IOException".
    /// </summary>
    public sealed class ExceptionPath
    {
        private readonly string _path;

        public ExceptionPath(Exception exception)
        {
            var path = new System.Text.StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                path.Append(path.Length == 0 ? "" : "/").Append(current.GetType().FullName);
            }

            _path = path.ToString();
        }

        public override string ToString() => _path;
    }
}
