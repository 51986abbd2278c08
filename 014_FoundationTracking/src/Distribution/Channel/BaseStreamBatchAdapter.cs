using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Tracking.Distribution.Storage;
using NLog;

namespace Foundation.Tracking.Distribution.Channel
{
    /// <summary>
    ///     Base adapter for stream based event batch adapters.
    /// </summary>
    public abstract class BaseStreamBatchAdapter : IBatchAdapter
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseStreamBatchAdapter" /> class.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        /// <exception cref="ArgumentNullException"><paramref name="stream" /> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="stream" /> is readonly.</exception>
        protected BaseStreamBatchAdapter(Stream stream)
            : this(stream, true)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseStreamBatchAdapter" /> class.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        /// <param name="ownStream">Indicates whether to dispose output stream when object id disposed.</param>
        /// <exception cref="ArgumentNullException"><paramref name="stream" /> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="stream" /> is readonly.</exception>
        protected BaseStreamBatchAdapter(Stream stream, bool ownStream)
        {
            OwnStream = ownStream;
            // OwnStream is set before the null check, but a null stream throws, so no instance
            // exists with that flag.
            OutputStream = Check.NotNull(stream, nameof(stream));
            if (!OutputStream.CanWrite)
            {
                throw new ArgumentException("Stream is not writeable.");
            }
        }

        /// <summary>
        ///     Indicates whether the stream should be disposed.
        /// </summary>
        protected bool OwnStream { get; }

        /// <summary>
        ///     Output stream.
        /// </summary>
        protected Stream OutputStream { get; }

        /// <summary>
        ///     Writes batch of records.
        /// </summary>
        /// <param name="batch">Batch of event records.</param>
        public virtual async Task WriteBatch(IBatch batch)
        {
            Check.NotNull(batch, nameof(batch));

            // Takes a snapshot of the batch, so records are written in order even if the batch
            // changes during the writes.
            var records = batch.AsReadOnly();
            Logger.Trace(CultureInfo.InvariantCulture, "Writing {0} event records.", records.Count);
            foreach (var e in records)
            {
                // Records are written one at a time. A failure stops the batch and leaves earlier
                // records already written to the stream.
                await WriteRecord(e).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Write event record in a specific batch format.
        /// </summary>
        /// <param name="record">Event record.</param>
        public abstract Task WriteRecord(EventRecord record);

        #region Implementation of IDisposable

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Disposing

        /// <summary>
        ///     Releases the unmanaged resources used by the <see cref="T:System.IO.Stream" /> and
        ///     optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        ///     true to release both managed and unmanaged resources; false to release only unmanaged
        ///     resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The output stream is disposed only when this adapter owns it. Otherwise the caller
            // keeps control of it.
            if (disposing && OwnStream)
            {
                OutputStream.Dispose();
            }
        }

        #endregion
    }
}
