/*
 * Static holder exposing a single get-only ConfigFileLocation string.
 */
namespace RalriNex
{
    internal static class TorConfigService
    {
        public static string ConfigFileLocation { get; }
    }
}
