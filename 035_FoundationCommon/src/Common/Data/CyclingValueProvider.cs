using System;
using System.Collections.Generic;
using System.Linq;
using Foundation.Annotations;

namespace Foundation.Common.Data
{
    /// <summary>
    /// Gives one item of a list at a time: the first one to begin with, and the next one, wrapping
    /// around, at each <see cref="Cycle"/>. A change of the current item raises ValueChanged.
    /// </summary>
    public sealed class CyclingValueProvider<T> : Valuable<T>, IDisposable
    {
        private readonly object _lock = new object();
        private IReadOnlyList<T> _items;
        private int _index;

        public CyclingValueProvider([NotNull] IEnumerable<T> items)
            : base(default)
        {
            Assign(items);
        }

        /// <summary>
        /// Replaces the items and starts again from the first one.
        /// </summary>
        public void Assign([NotNull] IEnumerable<T> items)
        {
            var list = Check.NotNull(items, nameof(items)).ToList();
            Check.NotEmpty(list, nameof(items));

            lock (_lock)
            {
                _items = list;
                _index = 0;
            }

            Value = list[0];
        }

        /// <summary>
        /// Moves to the next item.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The provider was disposed.</exception>
        public void Cycle()
        {
            T next;
            lock (_lock)
            {
                if (_items == null)
                {
                    throw new ObjectDisposedException(nameof(CyclingValueProvider<T>));
                }

                _index = (_index + 1) % _items.Count;
                next = _items[_index];
            }

            Value = next;
        }

        /// <summary>
        /// Drops the items: the current value stays and cycling ends.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _items = null;
            }
        }
    }
}
