using System;

namespace Calmedor.Common.Logging
{
    /// <summary>
    /// A named logger; obtained through LoggerFactory.Get.
    /// </summary>
    public interface ILogger
    {
        string Name { get; }

        void Debug(string message);

        void Info(string message);

        void Warn(string message);

        void Error(string message, Exception exception = null);

        /// <summary>
        /// A logger for one scope, named after this one; disposing it ends the scope.
        /// </summary>
        IDisposableLogger GetSubLogger(string name);
    }
}
