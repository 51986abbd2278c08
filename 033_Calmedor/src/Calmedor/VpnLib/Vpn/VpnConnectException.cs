using System;

namespace Calmedor.VpnLib.Vpn
{
    /// <summary>
    ///     Represents exception, which arises while connecting to a VPN.
    /// </summary>
    public class VpnConnectException : Exception
    {
        /// <inheritdoc />
        public VpnConnectException(string message) : base(message)
        { }

        /// <inheritdoc />
        public VpnConnectException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
