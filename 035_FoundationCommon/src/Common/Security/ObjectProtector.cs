using System;
using System.Security.Cryptography;
using System.Text;
using Foundation.Annotations;

namespace Foundation.Common.Security
{
    public static class ObjectProtector
    {
        /// <summary>
        /// A name derived from the seed that does not show it: the first <paramref name="length"/>
        /// hex digits of the seed's SHA-256 hash. The same seed always gives the same name.
        /// </summary>
        public static string DeriveSecureString([NotNull] string seed, int length)
        {
            Check.NotNull(seed, nameof(seed));

            using (var sha = SHA256.Create())
            {
                var hex = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(seed))).Replace("-", string.Empty);
                return hex.Substring(0, Math.Min(length, hex.Length)).ToLowerInvariant();
            }
        }
    }
}
