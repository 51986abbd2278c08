/*
 * Resolves the full path where an update file is kept.
 */
using Foundation.Annotations;

namespace Foundation.Update.Configuration
{
    internal interface IUpdatePathProvider
    {
        [NotNull]
        string GetUpdatePath([CanBeNull] string updateFilename);
    }
}
