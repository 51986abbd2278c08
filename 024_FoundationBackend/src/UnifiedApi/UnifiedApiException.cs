using System;
using System.Runtime.Serialization;

namespace Foundation.UnifiedApi
{
    /// <summary>
    /// A call of the backend API failed: it could not be sent, the backend refused it, or its
    /// answer could not be read.
    /// </summary>
    [Serializable]
    public class UnifiedApiException : Exception
    {
        public UnifiedApiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UnifiedApiException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
