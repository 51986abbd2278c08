using System;
using Foundation.Common;
using System.IO;
using System.Net;
using JetBrains.Annotations;

namespace Foundation.Vpn.Ipsec.Ras
{
    /// <summary>
    /// API for dialing entries.
    /// </summary>
    internal interface IDialer : IDisposable
    {
        /// <summary>
        /// Raised when a dial is completed.
        /// </summary>
        /// <remarks>This can be triggered by cancel or completion.</remarks>
        event EventHandler<DialCompletedEventArgs> DialCompleted;

        /// <summary>
        /// Raised when there is a monitoring error.
        /// </summary>
        /// <remarks>This is different from a dial error which would be reported in addition to <see cref="DialCompleted"/>.</remarks>
        event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Raised when the state transitions.
        /// </summary>
        /// <remarks>This event is raised during the connection process.</remarks>
        event ValueEventHandler<RasDialState> StateChanged;

        /// <summary>
        /// Starts a new dial.
        /// </summary>
        /// <param name="entry">Entry to use when dialing.</param>
        /// <param name="credential">The credentials to use.</param>
        /// <returns>Connection handle. NOTE: despite the connection initiation being async, the connection handle is usable immediately and should be watched before being abandoned.</returns>
        ConnectionHandle StartDial([NotNull] IEntry entry, [NotNull] NetworkCredential credential);

        /// <summary>
        /// Cancels an in-progress dial.
        /// </summary>
        void CancelDial();
    }
}
