/*
 * Bounds a concurrent queue by dequeuing the oldest items after each enqueue while the count is
 * above the maximum.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Calmedor.Common
{
    public class FixedSizedQueue<T> : IEnumerable<T>
    {
        private readonly int _maxSize;
        private readonly ConcurrentQueue<T> _queue;
        private readonly object _locker;

        /// <summary>
        /// The default int.MaxValue sets no bound; with maxSize 0 each item is dropped right after
        /// it is added.
        /// </summary>
        public FixedSizedQueue(int maxSize = int.MaxValue)
        {
            _queue = new ConcurrentQueue<T>();
            _locker = new object();
            _maxSize = maxSize;
        }

        public void Enqueue(T obj)
        {
            _queue.Enqueue(obj);
            // The lock stops two trimming threads from dequeuing for the same excess; the enqueue
            // sits outside it, so the count can briefly exceed the maximum.
            lock (_locker)
            {
                while (_queue.Count > _maxSize && _queue.TryDequeue(out _)) ;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The ConcurrentQueue enumerator walks a snapshot, so enumeration is not disturbed by
            // concurrent Enqueue calls.
            return _queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
