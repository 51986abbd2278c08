using Foundation.Annotations;

namespace Foundation.Update
{
    /// <summary>
    /// Interface to start update file (dedicated installer EXE or updater application).
    /// </summary>
    public interface IUpdateFileExecutor
    {
        /// <summary>
        /// Runs the update file with specified process waiting (blocking or non-blocking behavior).
        /// </summary>
        /// <param name="updateFileName">Name of the update file.</param>
        /// <param name="waitForExit">If set to <c>true</c>, waits for the process to finish.</param>
        void RunUpdate([NotNull] string updateFileName, bool waitForExit);
    }
}
