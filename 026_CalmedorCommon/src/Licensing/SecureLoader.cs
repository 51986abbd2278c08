// Stand-in for the string decryptor of the missing Licensing runtime: it decodes nothing.
namespace Licensing
{
    internal static class SecureLoader
    {
        /// <summary>
        /// The hidden string stays hidden: an empty string takes its place.
        /// </summary>
        public static string DecryptStringAt(int id)
        {
            return string.Empty;
        }
    }
}
