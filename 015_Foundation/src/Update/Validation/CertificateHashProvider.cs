/*
 * Supplies a hash string derived from the certificate that signed this assembly's module; the
 * update validator compares update files against it. The value is computed once per process, on
 * the first read of Value, and shared by all instances. When the module has no signer certificate
 * or loading fails, the value is an empty string.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Foundation.Common;
using Foundation.Extensions;
using NLog;

namespace Foundation.Update.Validation
{
    #region Class - CertificateHashProvider

    internal sealed class CertificateHashProvider : ICertificateHashProvider
    {
        #region Fields - Private

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private static readonly Lazy<string> Thumbprint = new Lazy<string>(GetCertHash);

        #endregion

        #region Properties - Public

        public string Value => Thumbprint.Value;

        #endregion

        #region Methods - Private

        private static string GetCertHash()
        {
            Module thisModule = typeof(CertificateHashProvider).Module;
            X509Certificate certificate = null;
            try
            {
                // GetSignerCertificate gives null for a module without an Authenticode signature,
                // which leads to the warning and the empty result.
                certificate = thisModule.GetSignerCertificate();
                if (certificate != null)
                {
                    string hash = certificate.GetCertPublicKeyHashString<SHA256>();
                    Logger.Trace("Certificate thumbprint loaded from module '{0}': '{1}'", thisModule, hash);
                    return hash;
                }
                Logger.Warn("The module '{0}' does not contain any certificate", thisModule);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Can't load certificate from '{0}' module.", thisModule);
            }
            finally
            {
                // Runs on every path, including after the hash has been returned.
                certificate.TryDispose();
            }

            // UpdateValidator rejects a blank hash from an update file before comparing, so this
            // empty value never matches it.
            return string.Empty;
        }

        #endregion
    }

    #endregion
}
