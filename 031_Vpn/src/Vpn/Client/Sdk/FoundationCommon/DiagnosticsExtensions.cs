using System;
using Foundation.Common.Diagnostics;

namespace Vpn.Client.Sdk
{
    /// <summary>
    /// The members of Foundation.Common's diagnostics types that only this assembly calls.
    /// </summary>
    internal static class DiagnosticsExtensions
    {
        extension(ExceptionPolicy)
        {
            /// <summary>
            /// Reports an exception that reached the dispatcher unhandled.
            /// </summary>
            public static void ReportDispatcherException(Exception exception)
            {
                ExceptionPolicy.ReportException(exception);
            }
        }

        extension(ExceptionInfo info)
        {
            /// <summary>
            /// The innermost exception of the chain that led to the reported one.
            /// </summary>
            public Exception BaseException => info.Exception.GetBaseException();
        }
    }
}
