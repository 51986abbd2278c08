using System.IO;
using JaldaLin.OnionFruit.Windows.Components.Storage.Settings.Extensions;
using JaldaLin.OnionFruit.Windows.Configuration;
using Newtonsoft.Json;

namespace JaldaLin.OnionFruit.Windows.Components.Storage
{
    /// <summary>
    /// Holds the user settings read from <see cref="OnionFruitUserSettings.Location"/> and writes them back
    /// </summary>
    public static class SettingsStorage
    {
        /// <summary>
        /// Gets the user settings last loaded
        /// </summary>
        public static OnionFruitUserSettings User { get; private set; }

        /// <summary>
        /// Reads the settings file; a missing file or a missing section gets its defaults
        /// </summary>
        public static OnionFruitUserSettings Load()
        {
            var location = OnionFruitUserSettings.Location;
            var settings = File.Exists(location) ? JsonConvert.DeserializeObject<OnionFruitUserSettings>(File.ReadAllText(location)) : null;

            User = (settings ?? new OnionFruitUserSettings()).WithDefaults();
            return User;
        }

        /// <summary>
        /// Writes the loaded settings to the settings file
        /// </summary>
        public static void Save()
        {
            var location = OnionFruitUserSettings.Location;
            Directory.CreateDirectory(Path.GetDirectoryName(location));
            File.WriteAllText(location, JsonConvert.SerializeObject(User, Formatting.Indented));
        }
    }
}
