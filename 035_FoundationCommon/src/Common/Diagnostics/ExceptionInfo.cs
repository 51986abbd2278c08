using System;
using System.Collections.Generic;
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
}
