using System;

namespace Calmedor.Common.Logging
{
    public interface IDisposableLogger : ILogger, IDisposable
    {
    }
}
