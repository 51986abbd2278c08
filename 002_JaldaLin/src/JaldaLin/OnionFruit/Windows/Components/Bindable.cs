/*
 * Generic holder pairing a value with a display name; PostSharp's WeakEvent attribute makes the
 * Updated event hold its subscribers weakly, and both properties read and write their backing
 * fields directly.
 */
using PostSharp.Patterns.Model;
using System;

namespace JaldaLin.OnionFruit.Windows.Components
{
    public class Bindable<T>
    {
        private T _value;
        private string _friendlyName;
        private EventHandler _valuedChangedHandler;

        [WeakEvent] public event EventHandler Updated;

        public string FriendlyName
        {
            get => _friendlyName;
            set => _friendlyName = value;
        }

        public T Value
        {
            get => _value;
            set => _value = value;
        }
    }
}
