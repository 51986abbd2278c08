/*
 * Tags a FilesCopier failure with its stage: verification, a lasting destination lock, or a failed
 * copy that led to rollback.
 */
using System;

namespace Calmedor.Common
{
    public enum FilesCopierFailure
    {
        Verify,
        Lock,
        Rollback
    }

    [Serializable]
    public class FilesCopierException : Exception
    {
        private readonly FilesCopierFailure reason;

        public FilesCopierException(string message, FilesCopierFailure reason) : base(message)
        {
            this.reason = reason;
        }

        public FilesCopierFailure Reason => reason;
    }
}
