// Stand-in for the encrypted string table the obfuscator put in place of the project's strings
// (paths, names, command lines, protocol words and log texts): it decodes nothing, and no plain text
// takes the place of a hidden string; every entry reads as an empty string.
namespace StringTable
{
    internal static class ResourceStrings
    {
        public static string GetString(int id)
        {
            return string.Empty;
        }
    }
}
