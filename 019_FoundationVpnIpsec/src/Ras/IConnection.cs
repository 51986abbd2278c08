using System;
using System.Net;
using System.Threading.Tasks;

namespace Foundation.Vpn.Ipsec.Ras
{
    /// <summary>
    /// Interface for interacting with RAS connections.
    /// </summary>
    internal interface IConnection
    {
        /// <summary>
        /// The correlation id for this connection.
        /// </summary>
        System.Guid CorrelationId { get; }

        /// <summary>
        /// The entry id for this connection.
        /// </summary>
        System.Guid EntryId { get; }

        /// <summary>
        /// Gets the handle to the raw managed connection.
        /// </summary>
        ConnectionHandle Handle { get; }

        /// <summary>
        /// The user defined device name.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// If this is an IP based connection, then this value will be filled with the local end point.
        /// </summary>
        IPAddress LocalEndPoint { get; }

        /// <summary>
        /// If this is an IP bsed connection, then this value will be filled with the remote end point.
        /// </summary>
        IPAddress RemoteEndPoint { get; }

        /// <summary>
        /// Gets the connections statistics (tx, rx, speed, duration, et. cetera).
        /// </summary>
        /// <returns>Connection statistics.</returns>
        ConnectionStatistics GetConnectionStatistics();

        /// <summary>
        /// Asynchronously disconnect this connection.
        /// </summary>
        /// <returns>A task representing the asynchronous disconnect and its subsequest continutation.</returns>
        Task HangUp();
    }
}
