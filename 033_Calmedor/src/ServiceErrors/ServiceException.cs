using System;

namespace ServiceErrors
{
    /// <summary>
    /// A Windows service the tunnel client needs is missing or does not run.
    /// </summary>
    internal class ServiceException : Exception
    {
        public ServiceException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
