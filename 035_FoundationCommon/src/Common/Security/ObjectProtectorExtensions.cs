using Foundation.Annotations;

namespace Foundation.Common.Security
{
    public static class ObjectProtectorExtensions
    {
        /// <summary>
        /// <see cref="ObjectProtector.DeriveSecureString"/> of <paramref name="seed"/>.
        /// </summary>
        public static string DeriveSecureString([NotNull] this string seed, int length)
        {
            return ObjectProtector.DeriveSecureString(seed, length);
        }
    }
}
