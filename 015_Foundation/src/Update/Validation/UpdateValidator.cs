/*
 * Checks that the downloaded update file at the configured path matches its update info and is
 * signed by an accepted certificate. Validate runs the checks in order: existence, size, SHA256
 * hash, embedded signature through WinTrust, then the signer certificate. The first failure throws
 * UpdateValidationException with its own UpdateError. The certificate is accepted when its hash is
 * among the configured thumbprints or equals the hash from ICertificateHashProvider. The helpers
 * either return true or throw.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Interop;
using Foundation.Extensions;
using Foundation.ServiceDiscovery.Update;
using Foundation.Update.Configuration;
using JetBrains.Annotations;
using NLog;
using Foundation.Annotations;

namespace Foundation.Update.Validation
{
    #region Class - UpdateValidator

    internal sealed class UpdateValidator : IUpdateValidator
    {
        #region Fields - Private

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly ICertificateHashProvider _certificateHashProvider;
        private readonly IValueProvider<UpdateConfig> _updateConfigProvider;

        #endregion

        #region Constructor

        public UpdateValidator(
            [NotNull] ICertificateHashProvider certificateHashProvider,
            [NotNull] IUpdateConfigProvider updateConfigProvider)
        {
            _certificateHashProvider = Check.NotNull(certificateHashProvider, nameof(certificateHashProvider));
            Check.NotNull(updateConfigProvider, nameof(updateConfigProvider));

            _updateConfigProvider = updateConfigProvider.CreateValueProvider();
        }

        #endregion


        #region Methods - Private Static

        private static bool ValidateExistence(FileInfo fileInfo)
        {
            if (!fileInfo.Exists)
            {
                throw new UpdateValidationException(UpdateError.NoUpdateFile);
            }

            return true;
        }

        private static bool ValidateSize(FileInfo fileInfo, UpdateInfo updateInfo)
        {
            // Compared exactly with updateInfo.Size, before hashing, so a file of the wrong length
            // fails without being read through.
            if (fileInfo.Length != updateInfo.Size)
            {
                throw new UpdateValidationException(UpdateError.InvalidUpdateFileSize);
            }

            return true;
        }

        private static async Task<bool> ValidateHash(FileInfo fileInfo, UpdateInfo updateInfo)
        {
            string hashString = await fileInfo.ComputeHashStringAsync<SHA256>()
                                              .ConfigureAwait(false);

            // Case-insensitive, so digest strings that differ only in letter case match.
            if (!string.Equals(hashString, updateInfo.Hash, StringComparison.OrdinalIgnoreCase))
            {
                throw new UpdateValidationException(UpdateError.InvalidUpdateFileHash);
            }

            return true;
        }

        private static bool ValidateSignature(FileInfo fileInfo)
        {
            // Only a file whose embedded signature passes this check reaches the certificate
            // comparison.
            if (!WinTrust.IsEmbeddedSignatureValid(fileInfo.FullName))
            {
                throw new UpdateValidationException(UpdateError.InvalidUpdateFileSignature);
            }

            return true;
        }

        private static async Task<string> GetCertHash(FileInfo fileInfo)
        {
            X509Certificate fromSignedFile = null;
            try
            {
                // For a signed file this constructor loads the signer's certificate; an unsigned
                // file throws CryptographicException, which the caller maps to a signature error.
                fromSignedFile = new X509Certificate(fileInfo.FullName);
                return await fromSignedFile.GetCertPublicKeyHashStringAsync<SHA256>()
                                                   .ConfigureAwait(false);
            }
            finally
            {
                fromSignedFile.TryDispose();
            }
        }

        #endregion

        #region Methods - Public

        public async Task Validate(UpdateInfo updateInfo)
        {
            Check.NotNull(updateInfo, nameof(updateInfo));

            UpdateConfig updateConfig = _updateConfigProvider.Value;
            // The path comes from the configuration on each call, not from updateInfo.
            var fileInfo = new FileInfo(updateConfig.UpdateFilePath);

            ValidateExistence(fileInfo);
            ValidateSize(fileInfo, updateInfo);
            await ValidateHash(fileInfo, updateInfo);
            ValidateSignature(fileInfo);
            await ValidateSignature(fileInfo, updateConfig);
        }

        #endregion

        #region Methods - Private

        private async Task<bool> ValidateSignature(FileInfo fileInfo, UpdateConfig updateConfig)
        {
            string updateFilePath = fileInfo.FullName;
            try
            {
                string updateFileHash = await GetCertHash(fileInfo)
                    .ConfigureAwait(false);

                // Rejecting a blank hash here means it can never match an empty configured entry
                // or the provider's empty fallback.
                if (string.IsNullOrWhiteSpace(updateFileHash))
                {
                    Logger.Warn(CultureInfo.InvariantCulture, "Update '{0}' does not contain any certificate",
                        updateFilePath);
                    throw new UpdateValidationException(UpdateError.InvalidUpdateFileSignature);
                }

                Logger.Trace("Certificate thumbprint loaded from update '{0}': '{1}'", updateFilePath, updateFileHash);

                var thumbprints = updateConfig.CertificateThumbprints;

                // An empty thumbprint list only logs a warning; the file can still pass through
                // the fallback below.
                if (thumbprints.Count == 0)
                {
                    Logger.Warn("The configuration does not contain any thumbprint.");
                }
                else if (thumbprints.Contains(updateFileHash, StringComparer.OrdinalIgnoreCase))
                {
                    return true;
                }
                else
                {
                    Logger.Trace("No matching remote thumbprint.");
                }

                // An update signed with the same certificate as this assembly is accepted whatever
                // the configured list holds.
                if (string.Equals(updateFileHash, _certificateHashProvider.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                throw new UpdateValidationException(UpdateError.InvalidUpdateFileSignature);
            }
            catch (CryptographicException exception)
            {
                // Only certificate loading errors are mapped here; an UpdateValidationException
                // thrown inside the try passes through unchanged.
                Logger.Error(exception, "Can't load certificate from path '{0}'.", updateFilePath);
                throw new UpdateValidationException(UpdateError.InvalidUpdateFileSignature, exception);
            }
        }

        #endregion
    }

    #endregion
}
