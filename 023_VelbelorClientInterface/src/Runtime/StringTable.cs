// Stand-in for the obfuscator's encrypted string table, whose class and data are not in the
// sources. It decodes nothing: each string reads as "hidden:" and its id, so strings under
// different ids stay apart (storage keys, navigation keys), the ones the code makes links of still
// parse as (unusable) absolute links, and no hidden text appears.
using System.Globalization;

namespace OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP
{
    internal static class AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG
    {
        internal static string FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(int id)
        {
            return "hidden:" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace Velbelor.Client.Interface.Common
{
    /// <summary>
    /// The same encrypted string table under the name the about screen calls it by.
    /// </summary>
    internal static class StringTable
    {
        internal static string Get(int id)
        {
            return OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(id);
        }
    }
}
