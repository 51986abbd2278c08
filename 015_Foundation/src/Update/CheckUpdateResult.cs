/*
 * Enumerates the possible outcomes of a single update check.
 */
namespace Foundation.Update
{
    internal enum CheckUpdateResult
    {
        AlreadyChecking,
        NoUpdateInfo,
        UpdateIsOld,
        UpdateFileReady,
        InvalidUpdateFile,
        UpdateGuardApplied
    }
}
