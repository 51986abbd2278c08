using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Tunnel.Client
{
    internal static class CertificatePin
    {
        /// <summary>
        /// The certificate's public key pin: the Base64 SHA-256 of its DER SubjectPublicKeyInfo.
        /// </summary>
        public static string CalculatePin(this X509Certificate certificate)
        {
            PublicKey key = new X509Certificate2(certificate).PublicKey;
            byte[] parameters = key.EncodedParameters.RawData;
            byte[] algorithm = Der(0x30, CryptoConfig.EncodeOID(key.Oid.Value).Concat(parameters).ToArray());
            byte[] bits = Der(0x03, new byte[] { 0 }.Concat(key.EncodedKeyValue.RawData).ToArray());
            byte[] info = Der(0x30, algorithm.Concat(bits).ToArray());
            using (var sha256 = SHA256.Create())
            {
                return Convert.ToBase64String(sha256.ComputeHash(info));
            }
        }

        private static byte[] Der(byte tag, byte[] content)
        {
            byte[] length;
            if (content.Length < 0x80)
            {
                length = new[] { (byte)content.Length };
            }
            else
            {
                byte[] size = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                length = new[] { (byte)(0x80 | size.Length) }.Concat(size).ToArray();
            }
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }
    }
}
