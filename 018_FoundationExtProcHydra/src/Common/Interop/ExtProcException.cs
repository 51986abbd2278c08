using System;
using System.Runtime.Serialization;

namespace Foundation.Common.Interop
{
    /// <summary>
    /// A call into an out-of-process host failed: the host could not be started or reached, or the
    /// COM call to it failed.
    /// </summary>
    [Serializable]
    public class ExtProcException : Exception
    {
        public ExtProcException(string message)
            : base(message)
        {
        }

        public ExtProcException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ExtProcException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
