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

        /// <summary>
        /// Reports the exception with its details: both are written to the trace listeners.
        /// </summary>
        public static void ReportException(ExceptionInfo info)
        {
            if (info != null)
            {
                Trace.TraceError("{0}", info);
            }
        }
    }

    /// <summary>
    /// The type of Tracking's IAppError.Path. It has no members: sent as its string form, it gives
    /// its type name.
    /// </summary>
    public sealed class ExceptionPath
    {
    }
}
