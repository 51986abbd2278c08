/*
 * UpdateException subtype for update validation failures; the error-code constructors pass an
 * empty message, so the UpdateError value carries the detail.
 */
using System;
using System.Runtime.Serialization;
using Foundation.Update;

namespace Foundation.Update.Configuration
{
    internal class UpdateValidationException : UpdateException
    {
        public UpdateValidationException()
        {
        }

        public UpdateValidationException(string message)
            : base(message)
        {
        }

        public UpdateValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public UpdateValidationException(UpdateError updaterError)
            : base(updaterError, string.Empty, null)
        {
        }

        public UpdateValidationException(UpdateError updaterError, Exception inner)
            : base(updaterError, string.Empty, inner)
        {
        }
    }
}
