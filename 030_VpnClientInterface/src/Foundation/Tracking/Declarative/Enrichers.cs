namespace Foundation.Tracking.Declarative
{
    /// <summary>
    /// Dimension keys that event enrichment shares with the web site's UI components.
    /// </summary>
    public static class Enrichers
    {
        /// <summary>
        /// The key of the UI action (the handler part of an onClick on the web site).
        /// </summary>
        public const string UIActionKey = "Action";
    }
}
