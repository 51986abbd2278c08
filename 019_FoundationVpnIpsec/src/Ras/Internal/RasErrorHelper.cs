/*
 * Turns RAS return codes into RasException instances, using the system's message text when it can
 * be looked up and a generic message containing the code otherwise.
 */
using System.Text;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings.NativeMethods;

namespace Foundation.Vpn.Ipsec.Ras.Internal
{
    internal static class RasErrorHelper
    {
        public static void ThrowIfNotSuccess(this int errorCode)
        {
            if (errorCode != RasErrorCode.Success)
            {
                throw CreateRasException(errorCode);
            }
        }

        public static RasException CreateRasException(int rasErrorCode)
        {
            // A null lookup falls back to a generic message, so code -5 gives "Generic error.
            // Code: -5".
            return new RasException(GetRasErrorString(rasErrorCode) ?? $"Generic error. Code: {rasErrorCode}", rasErrorCode);
        }

        private static string GetRasErrorString(int errorCode)
        {
            // Zero and negative codes skip the native lookup and yield null.
            if (errorCode > 0)
            {
                var sb = new StringBuilder(512);
                var result = RasGetErrorString(errorCode, sb, sb.Capacity);
                if (result == RasErrorCode.Success)
                {
                    return sb.ToString();
                }
            }

            return null;
        }
    }
}
