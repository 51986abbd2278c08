using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Calmedor.Common
{
    public static class HashHelper
    {
        /// <summary>
        /// Prefers the CryptoServiceProvider implementation and uses SHA256Managed if it cannot be
        /// created.
        /// </summary>
        public static HashAlgorithm GetSha256()
        {
            try
            {
                return new SHA256CryptoServiceProvider();
            }
            catch (Exception)
            {
                return new SHA256Managed();
            }
        }

        public static HashAlgorithm GetSha1()
        {
            return new SHA1CryptoServiceProvider();
        }

        /// <summary>
        /// Hash the given string and return the hex string.
        /// </summary>
        public static string ComputeHash(this HashAlgorithm algorithm, string data)
        {
            // UTF-8 encoded, so the same text always yields the same hash across machines.
            var bytes = Encoding.UTF8.GetBytes(data);
            return EncodeToHex(algorithm.ComputeHash(bytes));
        }

        /// <summary>
        /// Hash the given stream and return the hex string (in lower case).
        /// </summary>
        public static string ComputeHash(this HashAlgorithm algorithm, Stream data)
        {
            return EncodeToHex(algorithm.ComputeHash(data));
        }

        /// <summary>
        /// Joins bytes as two hex digits each with no separators, lower case, e.g. {0x0A, 0xFF}
        /// gives "0aff".
        /// </summary>
        private static string EncodeToHex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", string.Empty).ToLower();
        }
    }
}
