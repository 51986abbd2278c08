using System;
using System.Runtime.Serialization;

namespace Foundation.Update
{
    /// <summary>
    /// <para><see cref="Exception"/> raised when a problem occurs during an update</para>
    /// </summary>
    [Serializable]
    public class UpdateException : Exception
    {
        /// <see cref="UpdateException(UpdateError, string, Exception)"/>
        public UpdateException()
            : this(UpdateError.Unknown, string.Empty, null)
        {
            // Intended
        }

        /// <see cref="UpdateException(UpdateError, string, Exception)"/>
        public UpdateException(string message)
            : this(UpdateError.Unknown, message, null)
        {
            // Intended
        }

        /// <see cref="UpdateException(UpdateError, string, Exception)"/>
        public UpdateException(string message, Exception inner)
            : this(UpdateError.Unknown, message, inner)
        {
            // Intended
        }

        /// <see cref="UpdateException(UpdateError, string, Exception)"/>
        public UpdateException(UpdateError updaterError)
            : this(updaterError, string.Empty, null)
        {
            // Intended
        }

        /// <see cref="UpdateException(UpdateError, string, Exception)"/>
        public UpdateException(UpdateError updaterError, Exception inner)
            : this(updaterError, string.Empty, inner)
        {
            // Intended
        }

        /// <see cref="UpdateException(UpdateError, string, Exception)"/>
        public UpdateException(UpdateError updaterError, string message)
            : this(updaterError, message, null)
        {
            // Intended
        }

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="UpdateException"/> class</para>
        /// </summary>
        /// <param name="updaterError">The error of the updater</param>
        /// <param name="message">The error message</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference if no inner exception is specified</param>
        /// <inheritdoc cref="Exception(string, Exception)"/>
        protected UpdateException(UpdateError updaterError, string message, Exception inner)
            : base(message, inner)
        {
            // Error is set only here. The parameterless and message-only constructors pass
            // UpdateError.Unknown.
            Error = updaterError;
        }

        /// <inheritdoc cref="UpdateException(UpdateError, string, Exception)"/>
        protected UpdateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Intended
        }

        /// <inheritdoc cref="UpdateError"/>
        public UpdateError Error { get; }

        /// <inheritdoc cref="object.ToString"/>
        public override string ToString()
        {
            // Yields "Error" or "Error: Message", without stack trace or inner exception. For
            // example, "InvalidUpdateFileExitCode: The process exited with code 1".
            var str = Error.ToString();
            // Constructors without a message pass string.Empty, so Message is empty and no ": "
            // separator is added.
            if (!string.IsNullOrEmpty(Message))
            {
                str = str + ": " + Message;
            }
            return str;
        }

        /// <inheritdoc cref="Exception.GetObjectData"/>
        /// <exception cref="SecurityException"/>
        /// <exception cref="ArgumentNullException"/>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored under the key "Error" after the base exception data.
            info.AddValue("Error", Error);
        }
    }
}
