using System;
using System.Globalization;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Vpn.Client.Sdk.Management
{
    [PublicAPI]
    public static class ServiceNameHelper
    {
        /// <summary>
        /// Constructs name of the service for certain product and certain version.
        /// </summary>
        [NotNull]
        public static string FormatServiceName([NotNull] string serviceName, [NotNull] Version version)
        {
            serviceName.NotNull(nameof(serviceName));
            version.NotNull(nameof(version));
           
            // Service Name has limit of 256 characters. So shrink the given service name version to 3 part version - eg. 1.2.3
            return string.Format(CultureInfo.InvariantCulture, "{0}Svc_{1}", serviceName, version.ToString(3));
        }
    }
}
