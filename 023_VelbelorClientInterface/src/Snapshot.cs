using System;

namespace Velbelor.Client.Interface
{
    /// <summary>
    /// Remembers a value read at one moment and tells whether the value read now differs from it.
    /// </summary>
    internal sealed class Snapshot
    {
        private readonly Func<object> _read;
        private object _value;

        public Snapshot(Func<object> read)
        {
            _read = Guard.NotNull(read, nameof(read));
        }

        public bool IsChanged => !Equals(_value, _read());

        public void TakeSnapshot()
        {
            _value = _read();
        }
    }
}
