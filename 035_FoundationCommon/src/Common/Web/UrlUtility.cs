using System;

namespace Foundation.Common.Web
{
    public static class UrlUtility
    {
        /// <summary>
        /// Escapes the text for a URL query value; null gives the empty string.
        /// </summary>
        public static string UrlEncode(string text) => text == null ? string.Empty : Uri.EscapeDataString(text);
    }
}
