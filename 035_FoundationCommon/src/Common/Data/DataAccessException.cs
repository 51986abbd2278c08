using System;

namespace Foundation.Common.Data
{
    /// <summary>
    /// A value could not be read from or written to its store.
    /// </summary>
    public class DataAccessException : Exception
    {
        public DataAccessException(string message)
            : base(message)
        {
        }

        public DataAccessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
