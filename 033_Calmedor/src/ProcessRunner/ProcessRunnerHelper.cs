using Calmedor.Common;
using Calmedor.Common.Logging;

namespace ProcessRunner
{
    internal static class ProcessRunnerHelper
    {
        /// <summary>
        /// Runs a command line (the program, then its arguments) and waits for it; a failure is
        /// written to the log and not thrown.
        /// </summary>
        public static ProcessStartOutput RunProcess(string commandLine, ILogger log)
        {
            string trimmed = commandLine.Trim();
            int split = trimmed.IndexOf(' ');
            string fileName = split < 0 ? trimmed : trimmed.Substring(0, split);
            string arguments = split < 0 ? string.Empty : trimmed.Substring(split + 1);

            ProcessStartOutput output = ProcessHelper.Start(fileName, arguments, log);
            if (output.Exception != null)
                log.Warn(string.Format("{0} could not be started: {1}", fileName, output.Exception.Message));
            else if (output.ExitCode != 0)
                log.Warn(string.Format("{0} exited with {1}: {2}", fileName, output.ExitCode, output.Output));
            return output;
        }
    }
}
