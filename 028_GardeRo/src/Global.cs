namespace GardeRo
{
    /// <summary>
    /// The one main window of the client, set when it is created.
    /// </summary>
    public static class Global
    {
        public static MainWindow MainWindow { get; set; }
    }
}
