/*
 * Replaces only the first ordinal, case-sensitive match; with no match the text comes back
 * unchanged, so "a-b-c".ReplaceFirst("-", "+") gives "a+b-c".
 */
using System;

namespace Calmedor.Common
{
    public static class StringExtensions
    {
        public static string ReplaceFirst(this string text, string search, string replace)
        {
            if (text == null)
                throw new ArgumentNullException("cannot be null");

            int index = text.IndexOf(search, StringComparison.Ordinal);
            if (index < 0)
                return text;

            return text.Substring(0, index) + replace + text.Substring(index + search.Length);
        }
    }
}
