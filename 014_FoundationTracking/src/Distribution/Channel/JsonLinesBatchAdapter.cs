using System.IO;
using System.Threading.Tasks;
using Foundation.Tracking.Distribution.Storage;

namespace Foundation.Tracking.Distribution.Channel
{
    /// <summary>
    /// Writes a batch as JSON lines: each record's serialized event followed by a line feed.
    /// </summary>
    public sealed class JsonLinesBatchAdapter : BaseStreamBatchAdapter
    {
        private static readonly byte[] LineFeed = { (byte) '\n' };

        public JsonLinesBatchAdapter(Stream stream, bool ownStream)
            : base(stream, ownStream)
        {
        }

        public override async Task WriteRecord(EventRecord record)
        {
            await OutputStream.WriteAsync(record.What, 0, record.What.Length).ConfigureAwait(false);
            await OutputStream.WriteAsync(LineFeed, 0, LineFeed.Length).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Creates <see cref="JsonLinesBatchAdapter"/>s.
    /// </summary>
    public sealed class JsonLinesBatchAdapterFactory : IBatchAdapterFactory
    {
        public IBatchAdapter CreateStreamAdapter(Stream stream, bool ownStream)
        {
            return new JsonLinesBatchAdapter(stream, ownStream);
        }
    }
}
