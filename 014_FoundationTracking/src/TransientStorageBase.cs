namespace Foundation.Tracking
{
    /// <summary>
    /// What the writer and the readers of transient storage share: the extension of its files.
    /// </summary>
    public abstract class TransientStorageBase
    {
        public const string StorageFileExt = "trk";
    }
}
