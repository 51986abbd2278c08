using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Foundation.Annotations;

namespace Foundation.Extensions
{
    public static class HashExtensions
    {
        /// <summary>
        /// The hash of the file's content as lower-case hex digits.
        /// </summary>
        [NotNull]
        public static Task<string> ComputeHashStringAsync<THash>([NotNull] this FileInfo file)
            where THash : HashAlgorithm
        {
            Check.NotNull(file, nameof(file));

            return Task.Run(() =>
            {
                using (var algorithm = Create<THash>())
                using (var stream = file.OpenRead())
                {
                    return ToHex(algorithm.ComputeHash(stream));
                }
            });
        }

        /// <summary>
        /// The hash of the certificate's public key as lower-case hex digits.
        /// </summary>
        [NotNull]
        public static string GetCertPublicKeyHashString<THash>([NotNull] this X509Certificate certificate)
            where THash : HashAlgorithm
        {
            Check.NotNull(certificate, nameof(certificate));

            using (var algorithm = Create<THash>())
            {
                return ToHex(algorithm.ComputeHash(certificate.GetPublicKey()));
            }
        }

        [NotNull]
        public static Task<string> GetCertPublicKeyHashStringAsync<THash>([NotNull] this X509Certificate certificate)
            where THash : HashAlgorithm
        {
            return Task.Run(() => certificate.GetCertPublicKeyHashString<THash>());
        }

        private static HashAlgorithm Create<THash>()
            where THash : HashAlgorithm
        {
            return (HashAlgorithm) CryptoConfig.CreateFromName(typeof(THash).FullName)
                   ?? throw new NotSupportedException($"No implementation of {typeof(THash)}.");
        }

        private static string ToHex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
    }
}
