namespace Foundation.Update
{
    /// <summary>
    /// Codes from 100 upward are file validation failures. Codes below that cover missing info or
    /// location.
    /// </summary>
    public enum UpdateError
    {
        None,
        Unknown,
        NoUpdateInfo,
        NoUpdateFile,
        InvalidUpdateDirectory,
        /// <summary>
        /// Explicit value. Later members continue at 101 through 104, so inserting one here shifts
        /// the stored numbers.
        /// </summary>
        InvalidUpdateFileSize = 100,
        InvalidUpdateFileHash,
        InvalidUpdateFileSignature,
        InvalidUpdateFileProcess,
        InvalidUpdateFileExitCode,

        /// <summary>
        /// The lowest code of the file validation failures.
        /// </summary>
        UpdateValidationErrorBegin = InvalidUpdateFileSize
    }
}
