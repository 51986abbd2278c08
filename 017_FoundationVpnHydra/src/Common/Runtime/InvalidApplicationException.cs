using System;
using System.Runtime.Serialization;

namespace Foundation.Common.Runtime
{
    /// <summary>
    /// The application's own data (a shipped or served template, for instance) is not as the code
    /// expects it.
    /// </summary>
    [Serializable]
    public class InvalidApplicationException : Exception
    {
        public InvalidApplicationException(string message)
            : base(message)
        {
        }

        protected InvalidApplicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
