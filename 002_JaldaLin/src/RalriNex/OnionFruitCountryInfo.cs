/*
 * Entry and exit region lists serialized as the JSON keys in and out, with Destination naming the
 * JSON file. Both auto-properties start null until assigned.
 */
using System.Collections.Generic;
using Bia.Countries.Iso3166;
using Newtonsoft.Json;

namespace RalriNex
{
    internal class OnionFruitCountryInfo
    {
        // Start with a empty list for initial!
        private IList<string> _entryRegions = new List<string>();
        private IList<string> _exitRegions = new List<string>();

        public static string Destination => "onionfruit_country_info.json";

        [JsonProperty("in")] public IList<string> EntryRegions { get; set; }

        [JsonProperty("out")] public IList<string> ExitRegions { get; set; }
    }
}
