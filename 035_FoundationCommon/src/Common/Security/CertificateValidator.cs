using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Foundation.Annotations;

namespace Foundation.Common.Security
{
    public static class CertificateValidator
    {
        /// <summary>
        /// A check of a server's certificate that accepts it only when the system finds no fault
        /// with it (name, chain and dates); each refusal is traced with the name of
        /// <paramref name="owner"/>.
        /// </summary>
        public static Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> CreateDefaultPredicate([NotNull] Type owner)
        {
            Check.NotNull(owner, nameof(owner));

            return (request, certificate, chain, errors) =>
            {
                if (errors == SslPolicyErrors.None)
                {
                    return true;
                }

                Trace.TraceWarning("{0}: the certificate of {1} is refused ({2}).", owner.Name, request?.RequestUri?.Host, errors);
                return false;
            };
        }
    }
}
