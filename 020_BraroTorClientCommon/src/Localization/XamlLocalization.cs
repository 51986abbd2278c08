using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;

namespace BraroTor.Localization
{
    /// <summary>
    /// The client's texts come from the program's Localization/&lt;code&gt;.xaml dictionaries
    /// (keys "Lang.&lt;name&gt;"), merged into the application's resources.
    /// </summary>
    public static class XamlLocalization
    {
        private const string DictionaryFolder = "localization/";
        private static readonly DynamicResource _dynamic = new DynamicResource();
        private static ResourceDictionary _current;

        public static DynamicResource Dynamic
        {
            get { return _dynamic; }
        }

        /// <summary>
        /// The languages the program ships a dictionary for, read from its compiled resources.
        /// </summary>
        public static IEnumerable<CultureInfo> Languages
        {
            get
            {
                var languages = new List<CultureInfo>();
                var assembly = Assembly.GetEntryAssembly();
                var stream = assembly == null ? null : assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources");
                if (stream == null)
                    return languages;

                using (var reader = new ResourceReader(stream))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        var key = entry.Key.ToString();
                        if (!key.StartsWith(DictionaryFolder) || !key.EndsWith(".baml"))
                            continue;
                        try
                        {
                            languages.Add(new CultureInfo(Path.GetFileNameWithoutExtension(key)));
                        }
                        catch (CultureNotFoundException)
                        {
                            // A dictionary that is not named after a culture is no language.
                        }
                    }
                }
                return languages;
            }
        }

        /// <summary>
        /// Swaps the merged dictionary for the one of the language and tells bindings that every
        /// text changed.
        /// </summary>
        public static void Set(string lang)
        {
            var dictionary = new ResourceDictionary { Source = new Uri("/Localization/" + lang + ".xaml", UriKind.Relative) };
            var merged = Application.Current.Resources.MergedDictionaries;
            if (_current != null)
                merged.Remove(_current);
            merged.Add(dictionary);
            _current = dictionary;
            Dynamic.OnPropertyChanged(null);
        }
    }
}
