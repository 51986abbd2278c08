using System;
using System.IO;
using System.Threading.Tasks;

namespace Foundation.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads 8 bytes as a little-endian Int64; throws <see cref="EndOfStreamException"/> when
        /// the stream ends first.
        /// </summary>
        public static async Task<long> ReadInt64Async(this Stream stream)
        {
            var buffer = new byte[sizeof(long)];
            var read = 0;
            while (read < buffer.Length)
            {
                var count = await stream.ReadAsync(buffer, read, buffer.Length - read).ConfigureAwait(false);
                if (count == 0)
                {
                    throw new EndOfStreamException();
                }

                read += count;
            }

            return BitConverter.ToInt64(buffer, 0);
        }

        public static Task WriteInt64Async(this Stream stream, long value)
        {
            var buffer = BitConverter.GetBytes(value);
            return stream.WriteAsync(buffer, 0, buffer.Length);
        }
    }
}
