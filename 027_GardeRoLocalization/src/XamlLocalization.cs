using System;
using System.Linq;
using System.Windows;

namespace GardeRo.Localization
{
    /// <summary>
    /// The client's texts come from the program's Localization/&lt;code&gt;.xaml dictionaries (keys
    /// "Lang.&lt;name&gt;"), merged into the application's resources.
    /// </summary>
    public static class XamlLocalization
    {
        private const string DictionaryFolder = "/Localization/";
        private static readonly DynamicResource _dynamic = new DynamicResource();

        public static DynamicResource Dynamic
        {
            get { return _dynamic; }
        }

        /// <summary>
        /// Swaps the merged language dictionary (whoever merged it) for the one of the language and
        /// tells bindings that every text changed.
        /// </summary>
        public static void Set(string lang)
        {
            var merged = Application.Current.Resources.MergedDictionaries;
            foreach (var dictionary in merged.Where(d => d.Source != null && d.Source.OriginalString.StartsWith(DictionaryFolder)).ToList())
                merged.Remove(dictionary);
            merged.Add(new ResourceDictionary { Source = new Uri(DictionaryFolder + lang + ".xaml", UriKind.Relative) });
            Dynamic.OnPropertyChanged(null);
        }
    }
}
