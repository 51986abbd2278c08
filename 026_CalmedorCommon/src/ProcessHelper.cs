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
            ProcessStartInfo startInfo = default;
            string errorOutput = default;
            ProcessStartOutput output = new ProcessStartOutput();

            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            startInfo = new ProcessStartInfo(fileName, arguments);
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
                    // Standard output is read to the end before standard error. If the child fills
                    // the error pipe while output is still open, both sides can wait forever.
                    errorOutput = process.StandardOutput.ReadToEnd() + Environment.NewLine + process.StandardError.ReadToEnd();
                    // The two streams are joined with a newline, so when one is empty the trim
                    // removes the leftover line break.
                    errorOutput = errorOutput.Trim();
                    output.Output = errorOutput;
                    // Waiting comes after reading, since the reads only end when the child closes
                    // its pipes.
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
                output.Exception = e;
            }
            return output;
        }
    }
}
