namespace GarraBex_Updater
{
    public static class Updater
    {
        /// <summary>
        /// Gets or sets the view the updater reports to; the main window registers itself here
        /// </summary>
        public static IUpdaterUI Panel { get; set; }
    }
}
