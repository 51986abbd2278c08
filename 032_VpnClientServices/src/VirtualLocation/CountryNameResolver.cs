namespace Vpn.Client.Services.VirtualLocation
{
    using System;
    using System.Collections.Concurrent;
    using System.Globalization;
    using System.Linq;
    using Foundation.Annotations;

    /// <summary>
    /// Resolves ISO 3166 two-letter country codes to the countries' English names, as the system's
    /// region data knows them. Other codes (the optimal location "OP", city codes such as "DEBER")
    /// have no country name.
    /// </summary>
    internal sealed class CountryNameResolver : ICountryNameResolver
    {
        private readonly ConcurrentDictionary<string, string> _names =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Resolve(string code)
        {
            Check.NotNull(code, nameof(code));

            return _names.GetOrAdd(code, FindName);
        }

        private static string FindName(string code)
        {
            // RegionInfo also takes culture names ("en-US") and numeric codes; only two letters
            // are a country code here.
            if (code.Length != 2 || !code.All(c => c < 128 && char.IsLetter(c)))
            {
                return null;
            }

            try
            {
                return new RegionInfo(code.ToUpperInvariant()).EnglishName;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
