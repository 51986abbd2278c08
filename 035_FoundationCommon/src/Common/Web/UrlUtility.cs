using System;
using System.Collections.Specialized;
using System.Web;

namespace Foundation.Common.Web
{
    public static class UrlUtility
    {
        /// <summary>
        /// Escapes the text for a URL query value; null gives the empty string.
        /// </summary>
        public static string UrlEncode(string text) => text == null ? string.Empty : Uri.EscapeDataString(text);

        /// <summary>
        /// The name/value pairs of a URL query, with or without its leading '?', decoded.
        /// </summary>
        public static NameValueCollection ParseQueryString(string query) => HttpUtility.ParseQueryString(query);
    }
}
