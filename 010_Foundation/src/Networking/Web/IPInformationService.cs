using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common.Debugging;
using Newtonsoft.Json.Linq;

namespace Foundation.Networking.Web
{
    /// <summary>
    /// Asks a lookup service over HTTP for the caller's public address, its provider and country.
    /// No part names the lookup address: the quirk "ip-info"/"endpoint" sets it, and without it every
    /// lookup fails.
    /// </summary>
    internal sealed class IPInformationService : IIPInformationService, IDisposable
    {
        private readonly HttpClient _client = new HttpClient();
        private readonly Uri _endpoint = Quirks.Instance["ip-info"].Get<Uri>("endpoint").Value;

        public async Task<IIPInformation> GetIPInformationAsync(CancellationToken cancellationToken)
        {
            using (var response = await _client.GetAsync(_endpoint, cancellationToken).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var json = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

                return new IPInformation(IPAddress.Parse((string) json["query"]), (string) json["isp"] ?? string.Empty,
                    (string) json["countryCode"] ?? string.Empty);
            }
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        private sealed class IPInformation : IIPInformation
        {
            public IPInformation(IPAddress address, string internetServiceProvider, string countryCode)
            {
                Address = address;
                InternetServiceProvider = internetServiceProvider;
                CountryCode = countryCode;
            }

            public IPAddress Address { get; }

            public string InternetServiceProvider { get; }

            public string CountryCode { get; }
        }
    }
}
