/*
 * Supplies the single directory where transient storage is written.
 */
using System.IO;

namespace Foundation.Tracking
{
    public interface ITransientStorageWriterPathProvider
    {
        DirectoryInfo StoragePath { get; }
    }
}
