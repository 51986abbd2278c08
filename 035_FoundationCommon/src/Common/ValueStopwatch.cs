using System;
using System.Diagnostics;

namespace Foundation.Common
{
    /// <summary>
    /// A stopwatch that is a value: it holds only its start timestamp.
    /// </summary>
    public readonly struct ValueStopwatch
    {
        private readonly long _startTimestamp;

        private ValueStopwatch(long startTimestamp)
        {
            _startTimestamp = startTimestamp;
        }

        public static ValueStopwatch StartNew() => new ValueStopwatch(Stopwatch.GetTimestamp());

        public TimeSpan Elapsed => TimeSpan.FromSeconds((Stopwatch.GetTimestamp() - _startTimestamp) / (double) Stopwatch.Frequency);
    }
}
