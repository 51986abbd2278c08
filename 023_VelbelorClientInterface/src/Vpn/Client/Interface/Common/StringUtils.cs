using System.Text.RegularExpressions;

namespace Vpn.Client.Interface.Common
{
    internal static class StringUtils
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// Whether the text is an email address (name@domain.tld, no spaces); null is not.
        /// </summary>
        public static bool IsValidEmail(this string text)
        {
            return text != null && EmailRegex.IsMatch(text);
        }
    }
}
