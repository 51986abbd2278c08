using System;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Diagnostics;
using Newtonsoft.Json.Linq;

namespace Foundation.UnifiedApi
{
    /// <summary>
    /// What the backend is told about this client with each call. The values are read when a call
    /// is made, so a changed device id or time zone goes with the next call.
    /// </summary>
    public sealed class ClientMetadata
    {
        private readonly IComputerSystem _computerSystem;

        public ClientMetadata([NotNull] IComputerSystem computerSystem)
        {
            _computerSystem = Check.NotNull(computerSystem, nameof(computerSystem));
        }

        public IValueProvider<string> DeviceHash { get; set; }

        /// <summary>
        /// The token of the signed-in account; a call's answer may replace it.
        /// </summary>
        public IValuable<string> AuthorizationToken { get; set; }

        public IValueProvider<string> LanguageCodeIso2 { get; set; }

        public string PackageName { get; set; }

        public Version PackageVersion { get; set; }

        public IValueProvider<string> Tag { get; set; }

        public IValueProvider<string> DeviceId { get; set; }

        public IValueProvider<string> TimeZone { get; set; }

        /// <summary>
        /// The values as sent to the backend; the token is sent apart, in the request's header.
        /// </summary>
        public JObject ToJson() => new JObject
        {
            ["device_hash"] = DeviceHash?.Value,
            ["language"] = LanguageCodeIso2?.Value,
            ["package_name"] = PackageName,
            ["package_version"] = PackageVersion?.ToString(),
            ["tag"] = Tag?.Value,
            ["device_id"] = DeviceId?.Value,
            ["time_zone"] = TimeZone?.Value,
            ["os_version"] = _computerSystem.OperatingSystemVersion?.ToString()
        };
    }
}
