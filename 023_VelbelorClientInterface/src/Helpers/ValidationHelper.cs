using System.Net.Mail;
using System.Runtime.CompilerServices;

namespace Velbelor.Client.Interface.Helpers
{
    internal static class ValidationHelper
    {
        /// <summary>
        /// Check the email format
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValidEMail(string strIn)
        {
            // Return true if strIn is in valid e-mail format. 
            try
            {
                // MailAddress throws on null, empty or badly formed input, and the catch turns
                // that into false.
                var addr = new MailAddress(strIn);
                // The parsed address must equal the input exactly, so a display-name form or
                // surrounding spaces count as invalid.
                return addr.Address == strIn;
            }
            catch
            {
                return false;
            }
        }
    }
}
