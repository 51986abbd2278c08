/*
 * Loads XAML resource dictionaries named by culture into the running WPF application.
 * InitLanguages collects the names of compiled BAML entries from an assembly, and Languages turns
 * them into cultures. Set merges the default dictionary and then the requested one into
 * Application.Current.Resources, then raises a change notification on the shared Dynamic object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;

namespace Calmedor.Common.Localization
{
    public abstract class XamlLocalization
    {
        private const string DefaultLanguage = "default";

        /// <summary>
        /// Filled only by InitLanguages, so Languages reflects only assemblies passed there.
        /// </summary>
        private static readonly HashSet<string> resources = new HashSet<string>();
        public static void InitLanguages(Assembly assembly)
        {
            using (Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"))
            {
                using (ResourceReader reader = new ResourceReader(stream))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        if (new FileInfo(entry.Key.ToString()).Extension.Equals(".baml"))
                        {
                            // Every ".baml" in the key is removed, not just the trailing one.
                            var uri = entry.Key.ToString().Replace(".baml", null);
                            resources.Add(uri);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt lazily on each enumeration; names that CultureInfo rejects become null and are
        /// filtered out.
        /// </summary>
        public static IEnumerable<CultureInfo> Languages => new HashSet<string>(resources) { DefaultLanguage }
              .Select(uri =>
              {
                  try
                  {
                      return new CultureInfo(uri);
                  }
                  catch (Exception)
                  {
                      return null;
                  }
              }).Where(culture => culture != null);

        public static void Set(string lang)
        {
            // Applying default first removes the previous language dictionary, so the new language
            // is merged after the default one.
            if (lang != DefaultLanguage)
                ApplyLanguage(DefaultLanguage);

            ApplyLanguage(lang);
            Dynamic.OnPropertyChanged(null);
        }

        static ResourceDictionary currentResource = null;
        private static void ApplyLanguage(string culture)
        {
            ResourceDictionary newResource;

            // A missing or invalid file throws here, and the method then returns leaving the
            // merged dictionaries unchanged.
            try
            {
                newResource = new ResourceDictionary() { Source = new Uri($"/Localization/{culture}.xaml", UriKind.Relative) };
            }
            catch (Exception)
            {
                return;
            }

            if (currentResource != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(currentResource);
                currentResource = null;
            }

            Application.Current.Resources.MergedDictionaries.Add(newResource);

            // The default dictionary is never tracked, so later calls never remove it.
            if (culture != DefaultLanguage)
                currentResource = newResource;
        }

        #region bindings

        public static DynamicResource Dynamic { get { return dynamic; } }
        private static readonly DynamicResource dynamic = new DynamicResource();
        #endregion

    }
}
