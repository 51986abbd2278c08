using System;
using System.Net.Sockets;
using System.Threading;
using Foundation.Annotations;
using Foundation.Common;

namespace Foundation.Networking.Sockets
{
    /// <summary>
    /// The socket factory in use: the registered override, else plain TCP sockets.
    /// </summary>
    internal sealed class SocketFactoryRegistrar : ISocketFactoryRegistrar, ISocketFactory
    {
        private ISocketFactory _override;

        public IDisposable RegisterSocketFactoryOverride(ISocketFactory socketFactory)
        {
            Check.NotNull(socketFactory, nameof(socketFactory));
            Interlocked.Exchange(ref _override, socketFactory);

            return Disposable.Create(() => Interlocked.CompareExchange(ref _override, null, socketFactory));
        }

        public Socket CreateSocket()
        {
            return _override?.CreateSocket() ?? new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        public void DestroySocket(Socket socket)
        {
            var factory = _override;
            if (factory != null)
            {
                factory.DestroySocket(socket);
            }
            else
            {
                socket.Close();
            }
        }
    }
}
