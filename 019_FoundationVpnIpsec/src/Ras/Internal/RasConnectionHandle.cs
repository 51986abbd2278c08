using System;
using JetBrains.Annotations;
using Microsoft.Win32.SafeHandles;

namespace Foundation.Vpn.Ipsec.Ras.Internal
{
	/// <summary>
	/// Handle to a Ras connection
    /// </summary>
    internal sealed class RasConnectionHandle : ConnectionHandle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RasConnectionHandle"/> class.
        /// </summary>
        public RasConnectionHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RasConnectionHandle"/> class.
        /// </summary>
        /// <param name="handle">An integer that contains the address of the preexisting handle to wrap.</param>
        public RasConnectionHandle(IntPtr handle)
        {
            // Wraps the raw handle value exactly as given; nothing here checks that it still
            // refers to a live connection.
            SetHandle(handle);
        }
    }
}
