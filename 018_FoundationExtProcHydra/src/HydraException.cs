using System;
using System.Runtime.Serialization;

namespace Foundation.ExtProc.Hydra
{
    /// <summary>
    /// Hydra CAPI related exceptions.
    /// </summary>
    [Serializable]
    public class HydraException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="HydraException"/> class.</summary>
        public HydraException()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="HydraException"/> class with its message string set to message.</summary>
        /// <param name="message">A string that describes the exception.</param>
        public HydraException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="HydraException"/> class with its message string set to message and its inner exception set to innerException </summary>
        /// <param name="message">A string that describes the exception.</param>
        /// <param name="innerException">An exception that is the cause of the current exception. If the innerException parameter is not null, the current exception is raised .</param>
        public HydraException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="HydraException"/> class from the serialized data.</summary>
        /// <param name="info">The object that contains the serialized data.</param>
        /// <param name="context">The contextual information about the source or destination of the exception.</param>
        protected HydraException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
