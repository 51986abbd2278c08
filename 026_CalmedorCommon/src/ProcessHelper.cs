/*
 * Runs an external program with no shell or window, waits for it to exit, and returns its combined
 * standard output and error text, its exit code, and any exception in a ProcessStartOutput; an
 * optional logger gets the command line and, on a nonzero exit, the output.
 */
using Calmedor.Common.Logging;
using System;
using System.Diagnostics;
using System.Text;

namespace Calmedor.Common
{
    public abstract class ProcessHelper
    {
        public static ProcessStartOutput Start(string fileName, string arguments, ILogger logger = null)
        {
            string errorOutput;
            ProcessStartOutput output = new ProcessStartOutput();

            // This check comes before the try block, so a null name throws to the caller instead
            // of being stored in the result.
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            
            try
            {

                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.EnableRaisingEvents = true;

                    if (logger != null)
                    {
                        logger.Debug(("ProcessHelper.Start(" + fileName + "," + arguments).TrimEnd());
                    }

                    process.Start();
                    // Standard error is read in the background while standard output is read to
                    // the end, so neither pipe can fill up and block the child.
                    var errorTask = process.StandardError.ReadToEndAsync();
                    // Standard output comes first, then a newline, then the error text; the Trim
                    // below removes that newline when either stream is empty.
                    errorOutput = process.StandardOutput.ReadToEnd() + Environment.NewLine + errorTask.GetAwaiter().GetResult();
                    errorOutput = errorOutput.Trim();
                    output.Output = errorOutput;
                    // Both streams are already at end of file here, so this wait only ensures that
                    // ExitCode can be read.
                    process.WaitForExit();
                    output.ExitCode = process.ExitCode;

                    if (output.ExitCode != 0 && logger != null)
                    {
                        logger.Debug(string.Format("ProcessHelper.Start returned {0}", output.ExitCode) + Environment.NewLine + errorOutput);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures, such as a program that cannot be found, are stored, not thrown;
                // ExitCode then stays 0, so callers should check Exception first.
                output.Exception = e;
            }
            return output;
        }
    }
}
