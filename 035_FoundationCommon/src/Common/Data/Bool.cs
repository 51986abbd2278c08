using System;

namespace Foundation.Common.Data
{
    /// <summary>
    /// A boolean that can stand as a reference-free generic argument of value providers; it converts
    /// to and from bool.
    /// </summary>
    public readonly struct Bool : IEquatable<Bool>
    {
        public static readonly Bool True = new Bool(true);
        public static readonly Bool False = new Bool(false);

        private readonly bool _value;

        private Bool(bool value)
        {
            _value = value;
        }

        public static implicit operator bool(Bool value) => value._value;

        public static implicit operator Bool(bool value) => value ? True : False;

        public bool Equals(Bool other) => _value == other._value;

        public override bool Equals(object obj) => obj is Bool other && Equals(other);

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value.ToString();
    }
}
