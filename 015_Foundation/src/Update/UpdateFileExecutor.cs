/*
 * Starts an update executable with a /silent argument, no shell and no window, and optionally
 * blocks until it exits. A null result from Process.Start raises InvalidUpdateFileProcess; when
 * waiting, any nonzero exit code raises InvalidUpdateFileExitCode with that code in the message.
 */
using System.Diagnostics;
using Foundation.Annotations;

namespace Foundation.Update
{
    /// <inheritdoc cref="IUpdateFileExecutor"/>
    internal sealed class UpdateFileExecutor : IUpdateFileExecutor
    {
        public void RunUpdate([NotEmpty] string updateFileName, bool waitForExit)
        {
            Check.NotEmpty(updateFileName, nameof(updateFileName));
            var info = new ProcessStartInfo(updateFileName, "/silent")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // Disposing only releases the handle; the started process keeps running.
            using var process = Process.Start(info);
            if (process == null)
            {
                throw new UpdateException(UpdateError.InvalidUpdateFileProcess);
            }
            if (waitForExit)
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new UpdateException(UpdateError.InvalidUpdateFileExitCode, $"The process exited with code {process.ExitCode}");
                }
            }
        }
    }
}
