using System;
using System.Runtime.InteropServices;

namespace Foundation.Extensions
{
    internal static class IntPtrExtensions
    {
        /// <summary>
        /// Copies <paramref name="length"/> bytes from native memory, so the result stays valid after
        /// the buffer is handed back.
        /// </summary>
        public static ReadOnlyMemory<byte> ToReadOnlyMemory(this IntPtr buffer, int length)
        {
            var bytes = new byte[length];
            Marshal.Copy(buffer, bytes, 0, length);
            return bytes;
        }
    }
}
