using System.IO;
using Calmedor.VpnLib.Settings;

namespace Calmedor.VpnService.Service
{
    /// <summary>
    /// The service's settings and backups as one JSON file.
    /// </summary>
    internal class SettingsFile : IConfigurationStore
    {
        public const string Name = "ServiceSettings.json";

        private readonly string path;

        public SettingsFile(string path)
        {
            this.path = path;
        }

        public string Load()
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void Save(string json)
        {
            File.WriteAllText(path, json);
        }
    }
}
