using System;

namespace ConfigErrors
{
    /// <summary>
    /// The tunnel client could not be configured.
    /// </summary>
    internal class ConfigException : Exception
    {
        public ConfigException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
