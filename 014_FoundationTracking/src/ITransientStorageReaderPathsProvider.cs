/*
 * Supplies the directories from which consumers read transient storage.
 */
using System.Collections.Generic;
using System.IO;

namespace Foundation.Tracking
{
    public interface ITransientStorageReaderPathsProvider
    {
        IEnumerable<DirectoryInfo> ConsumerPaths { get; }
    }
}
