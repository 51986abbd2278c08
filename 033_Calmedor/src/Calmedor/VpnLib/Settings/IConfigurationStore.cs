namespace Calmedor.VpnLib.Settings
{
    /// <summary>
    /// Where the service keeps its settings and backups: one JSON text.
    /// </summary>
    public interface IConfigurationStore
    {
        /// <summary>The text saved last, or null when nothing was saved yet.</summary>
        string Load();

        void Save(string json);
    }
}
