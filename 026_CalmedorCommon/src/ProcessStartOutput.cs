/*
 * Result of ProcessHelper.Start; setters are internal, and Output starts empty rather than null.
 */
using System;

namespace Calmedor.Common {
    public class ProcessStartOutput {
        public ProcessStartOutput() { Output = string.Empty; }

        public string Output { get; internal set; }
        public int ExitCode { get; internal set; }
        public Exception Exception { get; internal set; }
    }
}
