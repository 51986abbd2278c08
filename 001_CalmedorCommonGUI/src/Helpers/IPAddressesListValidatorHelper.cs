/*
 * Checks a multi-line text of IP entries and accepts it only if every non-blank line is a single
 * address, a two-address range joined by a hyphen, or a slash-form network. Blank or non-string
 * input counts as valid.
 */
using System;
using System.Linq;
using System.Net;

namespace Calmedor.Common.GUI.Helpers
{
    public abstract class IPAddressesListValidatorHelper
    {
        public static bool Validate(object value)
        {
            var s = value as string;
            if (string.IsNullOrWhiteSpace(s))
                return true;
            foreach (var rs in s.Split(new[] {Environment.NewLine}, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.IsNullOrWhiteSpace(rs))
                    continue;
                var t = rs.Trim();
                if (t.Contains("-"))
                {
                    var pv = t.Split(new[] {'-'}, System.StringSplitOptions.RemoveEmptyEntries);
                    if (pv.Length != 2)
                        return false;
                    if (pv.Any(o => !IPAddress.TryParse(o.Trim(), out _)))
                    {
                        return false;
                    }
                }
                else if (t.Contains("/"))
                {
                    if (!IPNetwork.TryParse(t, out _))
                        return false;
                }
                else
                {
                    if (!IPAddress.TryParse(t, out _))
                        return false;
                }
            }
            // Reached only when no line failed.
            return true;
        }
    }
}
