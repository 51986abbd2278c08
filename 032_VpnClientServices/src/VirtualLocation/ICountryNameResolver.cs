using Foundation.Annotations;
using JetBrains.Annotations;

namespace Vpn.Client.Services.VirtualLocation
{
    /// <summary>
    /// Maps country codes to display names.
    /// </summary>
    public interface ICountryNameResolver
    {
        /// <summary>
        /// If a country with code exists returns the country's name; otherwise returns null.
        /// </summary>
        /// <param name="code">The country code in the ISO 3166 two-letter country codes.</param>
        [CanBeNull]
        string Resolve([NotNull] string code);
    }
}
