using System;
using JetBrains.Annotations;

namespace Foundation.Networking.Sockets
{
    /// <summary>
    /// Lets a connection put its own socket factory in place of the default one while it lasts.
    /// </summary>
    public interface ISocketFactoryRegistrar
    {
        /// <summary>
        /// The override stays until the result is disposed.
        /// </summary>
        [NotNull]
        IDisposable RegisterSocketFactoryOverride([NotNull] ISocketFactory socketFactory);
    }
}
