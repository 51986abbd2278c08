using System.Runtime.InteropServices;

namespace Vpn.Client.Sdk
{
    /// <summary>
    /// The COM result codes this assembly tells apart.
    /// </summary>
    internal enum HRESULT
    {
        /// <summary>
        /// WPF's render thread failed (0x88980406).
        /// </summary>
        UCEERR_RENDERTHREADFAILURE = unchecked((int)0x88980406)
    }

    internal static class HRESULTExtensions
    {
        public static bool Match(this COMException exception, HRESULT result) => exception.ErrorCode == (int)result;
    }
}
