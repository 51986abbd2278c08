using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Foundation.Common.Data
{
    /// <summary>
    /// A whole number as an event property; it converts from int and is written as a JSON number.
    /// </summary>
    [JsonConverter(typeof(IntegerJsonConverter))]
    public readonly struct Integer : IEquatable<Integer>
    {
        private Integer(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static implicit operator Integer(int value) => new Integer(value);

        public bool Equals(Integer other) => Value == other.Value;

        public override bool Equals(object obj) => obj is Integer other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);

        private sealed class IntegerJsonConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(Integer);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(((Integer) value).Value);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                new Integer(Convert.ToInt32(reader.Value, CultureInfo.InvariantCulture));
        }
    }
}
