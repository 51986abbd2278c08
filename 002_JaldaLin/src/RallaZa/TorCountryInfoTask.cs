/*
 * Task holding a Bindable path plus a fallback country info that lists eight exit regions and
 * leaves EntryRegions unset.
 */
using JaldaLin.OnionFruit.Windows.Components;
using GarraBex_Tasks;
using RalriNex;
using Newtonsoft.Json;

namespace RallaZa
{
    internal class TorCountryInfoTask : IOnionFruitTask
    {
        private readonly Bindable<string> _pathBinding;

        /// <summary>
        /// Being expression-bodied, each read builds a fresh instance, so changes to one copy never
        /// reach the next.
        /// </summary>
        private static OnionFruitCountryInfo DefaultInfo => new OnionFruitCountryInfo()
        {
            ExitRegions = new[]
            {
                "eu",
                "us",
                "au",
                "de",
                "fr",
                "ca",
                "nl",
                "lk"
            }
        };
    }
}
