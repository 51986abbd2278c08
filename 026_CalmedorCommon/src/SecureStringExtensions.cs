/*
 * Copies a SecureString's contents into an ordinary managed string, using an unmanaged buffer as
 * the intermediate step.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Calmedor.Common
{
    public static class SecureStringExtensions
    {
        public static string ToUnsecureString(this SecureString value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            string str;
            IntPtr handle = IntPtr.Zero;

            try
            {
                handle = Marshal.SecureStringToGlobalAllocUnicode(value);
                str = Marshal.PtrToStringUni(handle);
            }
            finally
            {
                // Zeroes and frees the unmanaged copy even when conversion throws, so the
                // plaintext does not stay in that buffer.
                Marshal.ZeroFreeGlobalAllocUnicode(handle);
            }

            return str;
        }
    }
}
