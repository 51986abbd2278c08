/*
 * Persists event records in one stream as a queue of length-prefixed binary records: each record
 * is an 8-byte size followed by its serialized bytes, and a negated size marks a record already
 * handed out. Initialize must run first; it scans the stream for the first unread record and
 * counts the unread run that follows, and both Retrieve and Store wait for it to finish before
 * touching the stream. Store appends at the write offset and, once that offset passes the
 * capacity, drops the oldest unread records up to 30% of the capacity and moves the rest to the
 * start of the stream. Retrieve reads forward from the read offset and flips each size negative.
 * One semaphore lets only one Retrieve or Store run at a time, and HandleStreamFailure resets the
 * offsets or reopens the stream when a read or seek fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Diagnostics;
using Foundation.Common.Serialization;
using Foundation.Extensions;
using NLog;

namespace Foundation.Tracking.Distribution.Storage
{
    /// <summary>
    ///     Default Event record serialization strategy.
    /// </summary>
    public sealed class DefaultEventRecordSerializationStrategy : IEventRecordSerializationStrategy, IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared empty result returned on the early exits of Retrieve and Store; for Store it
        /// means no records are reported as discarded.
        /// </summary>
        private static readonly IEnumerable<EventRecord> EmptyRecords = Enumerable.Empty<EventRecord>();
        /// <summary>
        /// Soft limit on the write offset in bytes: a record may push the data past it before
        /// compaction runs, and Read also uses it to bound record sizes.
        /// </summary>
        private readonly long _capacity;
        /// <summary>
        /// Completed by Initialize, or faulted if initialization fails, so Retrieve and Store await
        /// it and fail the same way instead of reading a stream that was never scanned.
        /// </summary>
        private readonly TaskCompletionSource<object> _initTcs;
        /// <summary>
        /// Allows one Retrieve or Store at a time, since both move the shared offsets and the
        /// stream position.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Number of unread records between _readOffset and _writeOffset; Retrieve stops when it
        /// reaches zero.
        /// </summary>
        private int _eventsAvailable;
        private Stream _fileStream;
        /// <summary>
        /// Byte offset of the oldest record not yet retrieved; Read advances it past each record it
        /// returns.
        /// </summary>
        private long _readOffset;
        /// <summary>
        /// Opens the storage stream; the argument is true when the stream should be truncated,
        /// which only HandleStreamFailure asks for.
        /// </summary>
        private Func<bool, Stream> _streamFactory;
        /// <summary>
        /// Byte offset where Store appends the next record, which also marks the end of valid data.
        /// </summary>
        private long _writeOffset;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DefaultEventRecordSerializationStrategy" /> class.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        ///     <paramref name="capacity" /> must be greater than 0.
        /// </exception>
        public DefaultEventRecordSerializationStrategy(long capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity), capacity, "Capacity must be greater than 0.");
            }

            _capacity = capacity;
            _initTcs = new TaskCompletionSource<object>();
        }

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The stream may be null if Initialize never opened it or a reopen failed.
            _fileStream?.Dispose();
            _semaphore.Dispose();
        }

        /// <summary>
        ///     Initializes serialization strategy.
        /// </summary>
        /// <param name="streamFactory">Storage stream factory.</param>
        /// <returns>Task that signals that initialization is complete.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="streamFactory" /> is null.</exception>
        public async ValueTask Initialize(Func<bool, Stream> streamFactory)
        {
            _streamFactory = Check.NotNull(streamFactory, nameof(streamFactory));

            try
            {
                // Opened without truncation so records already in the stream are kept.
                _fileStream = _streamFactory(false);
                long firstEventReadOffset;
                EventRecord e;
                do
                {
                    // Remembers the offset before each read so that, when the loop ends, it holds
                    // the start of the first record not marked as read.
                    firstEventReadOffset = _readOffset;
                    // Reading with markRead false leaves the sizes untouched; a record whose When
                    // equals DateTime.MinValue counts as already read and is skipped.
                    e = await Read(false, new CancellationToken()).ConfigureAwait(false);
                    //skip "readed" events
                } while (e != null && e.When == DateTime.MinValue);

                // Counts consecutive unread records after the read-marked prefix; the scan stops
                // at a failed read, the end of the stream or a read-marked record.
                if (e != null)
                {
                    do
                    {
                        _eventsAvailable++;
                        e = await Read(false, new CancellationToken()).ConfigureAwait(false);
                        //store number of events available for reading
                    } while (e != null && e.When != DateTime.MinValue);
                }

                // Appends start where the scan stopped and reading restarts at the first unread
                // record. For example, two read records of 58 bytes each followed by three unread
                // ones of 58 bytes leave the read offset at 116, the write offset at 290 and
                // _eventsAvailable at 3.
                _writeOffset = _readOffset;
                _readOffset = firstEventReadOffset;
                // Releases any Retrieve or Store calls already waiting on initialization.
                _initTcs.SetResult(null);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to initialize.");

                // Faults the gate so pending and later Retrieve and Store calls throw this
                // exception too.
                _initTcs.TrySetException(exception);
                throw;
            }
        }

        /// <summary>
        ///     Retrieves a specific number of event records.
        /// </summary>
        /// <param name="count">Number of event records to retrieve.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Enumerable of event records.</returns>
        public ValueTask<IEnumerable<EventRecord>> Retrieve(int count, CancellationToken token)
        {
            return Retrieve(null, count, token);
        }

        /// <summary>
        ///     Retrieves event records that match the filter.
        /// </summary>
        /// <param name="filter">Event record filter.</param>
        /// <param name="count">Number of event records to look through.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Enumerable of event records.</returns>
        public async ValueTask<IEnumerable<EventRecord>> Retrieve(Predicate<EventRecord> filter, int count, CancellationToken token)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), count, "Count of records to retrieve must be greater than or equal to 0.");
            }

            // Waits until Initialize has scanned the stream; the await throws if initialization
            // failed.
            await _initTcs.Task.ConfigureAwait(false);
            try
            {
                await _semaphore.WaitAsync(token).ConfigureAwait(false);
            }
            catch (ObjectDisposedException exception)
            {
                // The semaphore throws this only after Dispose, so nothing is read.
                Logger.Error(exception, $"{nameof(Retrieve)}: Failed to acquire serialization semaphore .");
                ExceptionPolicy.ReportException(exception);
                return EmptyRecords;
            }

            try
            {
                if (_eventsAvailable == 0)
                {
                    return EmptyRecords;
                }

                if (_fileStream == null)
                {
                    return EmptyRecords;
                }

                // The stream must actually reach the read offset; any other seek result means the
                // offsets no longer fit the stream.
                if (_fileStream.Seek(_readOffset, SeekOrigin.Begin) != _readOffset)
                {
                    return EmptyRecords;
                }

                //try to read count events skipping readed
                var records = ImmutableList.CreateBuilder<EventRecord>();
                // count limits records looked at, not records returned: every record read is
                // marked read and removed from the count even when the filter rejects it, so
                // rejected records are dropped. For example, count 5 with a filter that accepts
                // every second record returns 2 or 3 records and consumes 5.
                for (long i = 0; i < count && _eventsAvailable > 0; i++)
                {
                    EventRecord e;
                    // Reading with markRead true flips the stored size negative so a later
                    // Initialize skips this record.
                    if ((e = await Read(true, token).ConfigureAwait(false)) != null)
                    {
                        _eventsAvailable--;
                        if (filter == null || filter(e))
                        {
                            records.Add(e);
                        }
                    }
                    else
                    {
                        // A failed read ends the batch; records already collected are still
                        // returned after the stream state is reset.
                        HandleStreamFailure();
                        break;
                    }
                }

                // The builder itself is returned as the enumerable, without building an immutable
                // list.
                return records;
            }
            finally
            {
                try
                {
                    // Released in finally so an exception while reading does not leave later Store
                    // and Retrieve calls blocked.
                    _semaphore.Release();
                }
                catch (SemaphoreFullException exception)
                {
                    Logger.Error(exception, $"{nameof(Retrieve)}: Failed to release serialization semaphore.");
                    ExceptionPolicy.ReportException(exception);
                }
            }
        }

        /// <summary>
        ///     Stores event records.
        /// </summary>
        /// <param name="records">New event records.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Enumerable of discarded event records or empty enumerable.</returns>
        public async ValueTask<IEnumerable<EventRecord>> Store(IEnumerable<EventRecord> records, CancellationToken token)
        {
            EventRecord dummy = null;

            Check.NotNull(records, nameof(records));
            // Materializes the input once so it can be counted and, if the semaphore is disposed,
            // returned whole.
            var recordCollection = records as ICollection<EventRecord> ?? records.ToList();
            if (recordCollection.Count == 0)
            {
                return EmptyRecords;
            }

            //resulting collection of discarded events (if storage capacity is exceeded)
            var discardedRecords = ImmutableList.CreateBuilder<EventRecord>();
            await _initTcs.Task.ConfigureAwait(false);

            try
            {
                await _semaphore.WaitAsync(token).ConfigureAwait(false);
            }
            catch (ObjectDisposedException exception)
            {
                Logger.Error(exception, $"{nameof(Store)}: Failed to acquire serialization semaphore .");
                ExceptionPolicy.ReportException(exception);
                // After Dispose, every incoming record is reported back as discarded.
                return recordCollection;
            }

            try
            {
                if (_fileStream == null)
                {
                    return EmptyRecords;
                }

                // Seeks only once; later records in the loop are written at the stream position
                // left after the previous record.
                if (_fileStream.Seek(_writeOffset, SeekOrigin.Begin) != _writeOffset)
                {
                    return EmptyRecords;
                }

                //append new records
                foreach (var e in recordCollection)
                {
                    using (var ms = new MemoryStream())
                    {
                        //serialize event record
                        try
                        {
                            // Each record is serialized to memory first so its byte length is
                            // known before the size prefix is written.
                            ObjectFormatter.WriteObject(e, MarkupType.Binary, ms);
                            ms.Seek(0, SeekOrigin.Begin);
                        }
                        catch (SerializationException)
                        {
                            //skip event
                            continue;
                        }

                        //event size
                        var size = ms.Length;
                        // Writes the 8-byte size prefix and then the record bytes; an I/O failure
                        // here propagates to the caller after the semaphore is released.
                        try
                        {
                            //write event size
                            await _fileStream.WriteInt64Async(size).ConfigureAwait(false);

                            //write event data
                            await ms.CopyToAsync(_fileStream, 81920, token).ConfigureAwait(false);
                        }
                        catch
                        {
                            throw;
                        }

                        //shift write position
                        _writeOffset += 8 + size;

                        //store number of events available for reading
                        _eventsAvailable++;
                    }

                    //checking capacity
                    if (_writeOffset <= _capacity)
                    {
                        continue;
                    }

                    //discarding 30% of space
                    var desiredReadOffset = (long)(_capacity * 0.3);
                    // Compaction target: unread records that start before 30% of capacity are
                    // dropped. For capacity 1000 the target is 300, so records starting below
                    // offset 300 are read without marking and returned as discarded.
                    try
                    {
                        _fileStream.Seek(_readOffset, SeekOrigin.Begin);
                    }
                    catch (IOException)
                    {
                        HandleStreamFailure();
                        return EmptyRecords;
                    }


                    //reading event (event size doesn't matter)
                    var permitted = true;
                    // Stops once the read offset reaches the target, no unread records remain, or
                    // a read fails; permitted records whether the last read succeeded. If the read
                    // offset is already past the target, nothing is discarded and only the move to
                    // the start happens.
                    while (_readOffset < desiredReadOffset && _eventsAvailable > 0 && (permitted = (dummy = await Read(false, token).ConfigureAwait(false)) != null))
                    {
                        discardedRecords.Add(dummy);
                        _eventsAvailable--;
                    }

                    // A failed read leaves the offsets unreliable, so the stream is reset and the
                    // records collected so far are not reported.
                    if (!permitted)
                    {
                        HandleStreamFailure();
                        return EmptyRecords;
                    }

                    const int bufsize = 4096;
                    var buffer = new byte[bufsize];
                    // Splits the unread bytes into 4096-byte chunks plus a remainder. For 10000
                    // bytes, iops is 2 and leftover is 1808, so the loop copies 4096, 4096 and
                    // then 1808 bytes; for an exact multiple the last pass has size 0 and breaks.
                    var iops = (int)((_writeOffset - _readOffset) / bufsize);
                    var leftover = (int)(_writeOffset - _readOffset) % bufsize;

                    // The copy target starts at 0, so unread data slides to the front of the
                    // stream.
                    _writeOffset = 0;
                    for (var i = 0; i <= iops; i++)
                    {
                        //if leftover count operations are read then next bytes to read count is equal to 0
                        var actualSize = i == iops ? leftover : bufsize;
                        if (actualSize == 0)
                        {
                            break;
                        }

                        try
                        {
                            //Copying everything to the beginning of the file
                            _fileStream.Seek(_readOffset, SeekOrigin.Begin);
                            // Seeks back and forth because reads and writes share one stream
                            // position; the source is never behind the target and each chunk is
                            // read whole before it is written, so no unread byte is overwritten
                            // before it is copied.
                            await _fileStream.ReadAsync(buffer, 0, actualSize, token).ConfigureAwait(false);
                            _readOffset += actualSize;

                            _fileStream.Seek(_writeOffset, SeekOrigin.Begin);
                            await _fileStream.WriteAsync(buffer, 0, actualSize, token).ConfigureAwait(false);
                            _writeOffset += actualSize;
                        }
                        catch (IOException)
                        {
                            HandleStreamFailure();
                            return EmptyRecords;
                        }
                    }

                    // After compaction, unread data starts at 0 and the write offset marks its
                    // end. The stale bytes after the write offset are truncated.
                    try
                    {
                        _fileStream.SetLength(_writeOffset);
                    }
                    catch (IOException)
                    {
                        HandleStreamFailure();
                        return EmptyRecords;
                    }

                    // Unread data now begins at the start of the stream.
                    _readOffset = 0;
                    dummy = null;
                }

                try
                {
                    // A flush failure is ignored; the records stay counted as stored.
                    await _fileStream.FlushAsync(token).ConfigureAwait(false);
                }
                catch (IOException)
                {
                    /**/
                }
            }
            finally
            {
                try
                {
                    _semaphore.Release();
                }
                catch (SemaphoreFullException exception)
                {
                    Logger.Error(exception, $"{nameof(Store)}: Failed to release serialization semaphore.");
                    ExceptionPolicy.ReportException(exception);
                }
            }

            // Holds only records dropped by compaction; records skipped for serialization errors
            // are not included.
            return discardedRecords.ToImmutable();
        }

        /// <summary>
        ///     Handles stream failure.
        /// </summary>
        private void HandleStreamFailure()
        {
            // Reopens without truncation and clears all offsets and counts.
            void ResetFileStream()
            {
                _fileStream = _streamFactory(false);
                _readOffset = 0;
                _writeOffset = 0;
                _eventsAvailable = 0;
            }

            try
            {
                //dispose in case of failure
                if (_fileStream == null)
                {
                    // With no stream to inspect, a new one is opened.
                    ResetFileStream();
                }
                else if (_fileStream.Position == _fileStream.Length)
                {
                    //partially reset in case everything is read from a file
                    _eventsAvailable = 0;
                    // When the failed read stopped at the end of the stream, nothing unread
                    // remains, so appends continue from the read offset and the existing bytes are
                    // kept.
                    _writeOffset = _readOffset;
                }
                else
                {
                    // Otherwise the contents are not relied on: the offsets are cleared and the
                    // stream is reopened with truncation, which empties it.
                    _readOffset = 0;
                    _writeOffset = 0;
                    _eventsAvailable = 0;
                    try
                    {
                        _fileStream.Close();
                        _fileStream = _streamFactory(true);
                    }
                    catch (IOException)
                    {
                        // With a null stream, Retrieve and Store return empty results and Read
                        // returns null.
                        _fileStream = null;
                    }
                }
            }
            catch (ObjectDisposedException exception)
            {
                Logger.Error(exception, $"{nameof(HandleStreamFailure)}: Failed to handle stream failure.");
                // Position or Length on a disposed stream throws, so a fresh stream is opened.
                ResetFileStream();
            }
        }

        /// <summary>
        ///     Reads event from the storage.
        /// </summary>
        /// <param name="markRead">Indicates whether event should be marked as read.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>One event from storage or null.</returns>
        /// <remarks>Event size smaller than a file size</remarks>
        private async ValueTask<EventRecord> Read(bool markRead, CancellationToken token)
        {
            if (_fileStream == null)
            {
                return null;
            }

            //move read position
            try
            {
                // A failed seek is ignored; the end-of-stream check below uses wherever the
                // position is.
                _fileStream.Seek(_readOffset, SeekOrigin.Begin);
            }
            catch (IOException)
            {
                /**/
            }

            //check eof
            if (_fileStream.Position == _fileStream.Length)
            {
                // Returns null without moving _readOffset, so callers treat the end of data as a
                // stop.
                return null;
            }

            long size;
            EventRecord record;
            try
            {
                //event size
                size = await _fileStream.ReadInt64Async().ConfigureAwait(false);


                // A size above int.MaxValue cannot be buffered and counts as a failed read.
                if (size > int.MaxValue)
                {
                    //too big event
                    return null;
                }

                // Negative sizes mark read records, so the absolute value is the length. The
                // record must fit between the read offset and the capacity: with capacity 1000 and
                // read offset 900, at most 92 bytes are accepted, and zero is rejected.
                var intSize = Math.Abs((int)size);
                if (intSize <= 0 || intSize > _capacity - _readOffset - 8)
                {
                    //invalid event size
                    return null;
                }

                var buffer = new byte[intSize];
                using (var ms = new MemoryStream(buffer, false))
                {
                    //event itself
                    await _fileStream.ReadAsync(buffer, 0, intSize, token).ConfigureAwait(false);
                    // Deserializes from the filled buffer; a null result or a serialization error
                    // counts as a failed read.
                    record = ObjectFormatter.ReadObject<EventRecord>(ms, MarkupType.Binary);
                    if (record == null)
                    {
                        return null;
                    }

                    // A negative prefix means the record was handed out before; its When is set to
                    // DateTime.MinValue so Initialize can recognize it.
                    if (size < 0)
                    {
                        record.When = DateTime.MinValue;
                    }
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (SerializationException)
            {
                return null;
            }

            if (markRead)
            {
                // Seeks back to the size prefix so the following write overwrites it in place.
                var positioned = true;
                try
                {
                    //move read position
                    _fileStream.Seek(_readOffset, SeekOrigin.Begin);
                }
                catch (IOException)
                {
                    positioned = false;
                }

                if (positioned)
                {
                    //"freeze" event
                    size = -size;
                    // A failed mark is ignored: the record is still returned and the offset still
                    // advances, so the record stays unread in the stream.
                    try
                    {
                        //mark event as read
                        await _fileStream.WriteInt64Async(size).ConfigureAwait(false);
                    }
                    catch (IOException)
                    {
                        /**/
                    }
                }
            }

            // Advances past the 8-byte prefix and the record bytes, whatever the sign of the
            // prefix.
            _readOffset += 8 + Math.Abs(size);
            return record;
        }
    }
}
