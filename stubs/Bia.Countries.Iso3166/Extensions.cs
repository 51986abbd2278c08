// Stand-in for Bia.Countries.Iso3166.Extensions: English country names, handed on to .NET's RegionInfo.
using System;
using System.Globalization;

namespace Bia.Countries.Iso3166.Extensions
{
    public static class CountryCodeExtensions
    {
        /// <summary>
        /// Gets the English name of the country, or the code itself where .NET knows no region for it
        /// </summary>
        public static string GetName(this CountryCode code)
        {
            try
            {
                return new RegionInfo(code.ToString()).EnglishName;
            }
            catch (ArgumentException)
            {
                return code.ToString();
            }
        }
    }
}
