using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Foundation.Annotations;

namespace Foundation.Common.Diagnostics
{
    /// <summary>
    /// An exception with named details of the circumstances it happened in.
    /// </summary>
    public sealed class ExceptionInfo
    {
        private readonly Dictionary<string, object> _details = new Dictionary<string, object>(StringComparer.Ordinal);

        public ExceptionInfo([NotNull] Exception exception)
        {
            Exception = Check.NotNull(exception, nameof(exception));
        }

        public Exception Exception { get; }

        public object this[string name]
        {
            set => _details[name] = value;
        }

        public override string ToString() =>
            string.Join(Environment.NewLine, new[] { Exception.ToString() }.Concat(_details.Select(x => $"{x.Key}: {x.Value}")));
    }

    public static class ExceptionInfoPolicy
    {
        extension(ExceptionPolicy)
        {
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
    }
}
