using System.Net.Sockets;

namespace Foundation.Networking.Sockets
{
    /// <summary>
    /// Provides the ability to create and destroy sockets to decouple
    /// other code from this operation. This allows customizing the sockets that are
    /// created without having to edit the code that performs this operation.
    /// </summary>
    public interface ISocketFactory
    {
        /// <summary>
        /// Creates a new socket.
        /// </summary>
        /// <returns>The new socket.</returns>
        Socket CreateSocket();

        /// <summary>
        /// Destroys a socket.
        /// </summary>
        /// <param name="socket">The socket to destroy.</param>
        void DestroySocket(Socket socket);
    }
}
