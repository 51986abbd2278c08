using System.Collections.Generic;
using System.Linq;
using Bia.Countries.Iso3166;
using Bia.Countries.Iso3166.Extensions;
using JaldaLin.OnionFruit.Windows.Localisation;

namespace JaldaLin.OnionFruit.Windows
{
    /// <summary>
    /// App-wide data prepared once for the windows
    /// </summary>
    public class Bootstrapper
    {
        public static Bootstrapper Instance { get; } = new Bootstrapper();

        /// <summary>
        /// Gets the countries the user can pick, by name, after the "random" choice (<see cref="CountryCode.Null"/>)
        /// </summary>
        public IEnumerable<KeyValuePair<string, CountryCode>> Countries { get; } =
            new[] { new KeyValuePair<string, CountryCode>(Locale.Random, CountryCode.Null) }
                .Concat(((CountryCode[])System.Enum.GetValues(typeof(CountryCode)))
                    .Where(c => c != CountryCode.Null)
                    .Select(c => new KeyValuePair<string, CountryCode>(c.GetName(), c))
                    .OrderBy(c => c.Key))
                .ToList();
    }
}
