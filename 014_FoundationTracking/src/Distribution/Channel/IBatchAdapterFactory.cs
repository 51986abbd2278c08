/*
 * Creates a batch adapter over a given stream, with a flag about ownership of that stream.
 */
using System.IO;

namespace Foundation.Tracking.Distribution.Channel
{
    public interface IBatchAdapterFactory
    {
        IBatchAdapter CreateStreamAdapter(Stream stream, bool ownStream);
    }
}
