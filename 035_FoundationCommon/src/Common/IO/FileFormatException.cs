using System;

namespace Foundation.Common.IO
{
    /// <summary>
    /// Data read from a source does not have the expected format.
    /// </summary>
    [Serializable]
    public sealed class FileFormatException : FormatException
    {
        public FileFormatException(Uri sourceUri, string message)
            : base(message)
        {
            SourceUri = sourceUri;
        }

        public Uri SourceUri { get; }
    }
}
