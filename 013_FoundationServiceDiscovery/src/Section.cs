using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Serialization;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Foundation.ServiceDiscovery
{
	/// <summary>
	/// Defines a section of the configuration data as send by the service. The type of value is expectation dependent.
	/// Common types are an object, array, string, or boolean.
	/// </summary>
	[DataContract(Name = "section", Namespace = "urn:vpn/sd")]
	[ObjectFormatterHint(MarkupType.Json, Compression = MarkupCompression.None, Secure = true)]
	public sealed class Section : IEquatable<Section>
	{
		/// <summary>
		/// A null value means the section has no value: HasValue is false and ValueType is None.
		/// This is distinct from a JSON null token.
		/// </summary>
		public Section([NotNull] SectionMetadata metadata, JToken value)
		{
			Metadata = Check.NotNull(metadata, nameof(metadata));
			Value = value;
		}

		/// <summary>
		/// JSON reading only: the members are set from the text (the constructor above would get no
		/// metadata, as its parameter is not named after the "meta" member).
		/// </summary>
		private Section()
		{
		}

		/// <summary>
		/// Section header or metadata.
		/// </summary>
		[DataMember(Name = "meta")]
		public SectionMetadata Metadata { get; internal set; }

		/// <summary>
		/// See <see cref="ValueType"/>.
		/// </summary>
		public bool HasValue => Value != null;

		/// <summary>
		/// See <see cref="ValueType"/>.
		/// </summary>
    public JTokenType ValueType => Value?.Type ?? JTokenType.None;

    /// <summary>
    /// JSON serialization only: this section's value.
    /// </summary>
    [DataMember(Name = "value")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string ValueJson
		{
			// The value is serialized as compact JSON text inside a string, not as a nested
			// object. A missing value round-trips as null, while a JSON null round-trips as the
			// text "null".
			get { return Value?.ToString(Formatting.None); }
			set
			{
				if (value == null)
				{
					Value = null;
				}
				else
				{
					// Malformed text makes JToken.Parse throw, which fails deserialization of the
					// whole section.
					Value = JToken.Parse(value);
				}
			}
		}

    /// <summary>
    /// Gets this section's value, if this section has a value defined.
    /// </summary>
    private JToken Value { get; set; }

    public override string ToString()
    {
      // Invariant culture keeps this diagnostic text the same on every machine.
      return string.Format(CultureInfo.InvariantCulture, "{0}; Value={1}", Metadata, FormatValue());
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(this, obj))
        return true;
      var other = obj as Section;
      return other != null && Equals(other);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Mixes the metadata hash with the structural hash of the value, so sections that compare
        // equal also hash alike. unchecked lets the multiply wrap on overflow.
        return ((Metadata != null ? Metadata.GetHashCode() : 0) * 397) ^ (Value != null ? JToken.EqualityComparer.GetHashCode(Value) : 0);
      }
    }

    /// <summary>
    /// Extracts a value from this section by searching for the specified key, and converting the stored value to the specified type.
    /// </summary>
    /// <remarks>
    /// This method expects the stored value to be a primitive or a DataContract i.e. type T must be a primitive or a DataContract
    /// in order to extract a value. Do not use this method to turn JSON data into .NET types/entities with missing or extra fields,
    /// or with type mismatch.
    /// </remarks>
    /// <exception cref="InvalidOperationException">
    /// If this section does not have a value, or the section the key refers to does not exist.
    /// </exception>
    /// <exception cref="SerializationException">If the stored value can not be turned into an object of the specified type.</exception>
    public T ExtractValue<T>()
    {
      // Both a missing value and an explicit JSON null are refused.
      if (ValueType == JTokenType.Null || ValueType == JTokenType.None)
        throw new InvalidOperationException("Can't extract value from a null token."); // <-- developer error

      T value;
      // Data contracts are deserialized from JSON text. All other types go through the JToken
      // conversion below.
      if (ObjectFormatter.IsDataContract<T>())
      {
        switch (ValueType)
        {
          case JTokenType.Object:
          case JTokenType.Array:
            value = ObjectFormatter.FromJson<T>(Value.ToString(Formatting.None));
            break;

          case JTokenType.String:
            // A string value is taken as JSON text holding the object, e.g. the string
            // "{\"a\":1}".
            value = ObjectFormatter.FromJson<T>(Value.Value<string>());
            break;

          // Numbers, booleans and other scalars cannot become a data contract.
          default:
            throw new InvalidOperationException("Can't extract value."); // <-- developer error
        }
      }
      else
      {
        try
        {
          // Only JsonException is rewrapped as SerializationException. Other conversion failures
          // propagate unchanged.
          value = Value.Value<T>();
        }
        catch (JsonException e)
        {
          throw new SerializationException(e.Message, e);
        }
      }
      return value;
    }

		/// <summary>
		/// For JSON values returns a JObject or (rarely) a JArray; for any other value type a copy of that value. A downstream
		/// code could cast to JObject/JArray in order to work with a JSON structure natively or to convert
		/// the object into a DataContract entity. If this section does not have a value,
		/// or the type of value is neither an object nor a string, an InvalidOperationException will be thrown.
		/// </summary>
		public JToken ExtractObject() => ExtractObjectInternal(clone: true);

		/// <summary>
		/// Given a new value, produces a new <see cref="Section"/>, using the value provided but keeping and cloning the same header as this <see cref="Section"/>.
		/// </summary>
		public Section CloneWithValue(JToken value)
		{
      // The metadata is cloned so the two sections do not share one mutable Token. The new value
      // is used as given.
      return new Section(Metadata.Clone(), value);
    }

    public bool Equals(Section other)
    {
      if (ReferenceEquals(null, other))
        return false;
      if (ReferenceEquals(this, other))
        return true;
      // Values are compared structurally. Two sections without values are equal when their
      // metadata are equal.
      return Equals(Metadata, other.Metadata) && JToken.EqualityComparer.Equals(Value, other.Value);
    }

    /// <summary>
    /// For JSON values returns a JObject or (rarely) a JArray; for any other value type a copy of that value. If this section does not have a value,
    /// or the type of value is neither an object nor a string, an <see cref="InvalidOperationException"/> will be thrown.
    /// </summary>
    internal JToken ExtractObjectInternal(bool clone)
    {
      // A section with no value yields null here rather than throwing.
      switch (ValueType)
      {
          case JTokenType.None:
            return Value;

          case JTokenType.Object:
          case JTokenType.Array:
          case JTokenType.Null:
            // When clone is false, the caller gets the stored token itself, and any edits change
            // this section.
            return clone ? Value.DeepClone() : Value;

          case JTokenType.String:
          {
            // Surrounding whitespace is ignored, so "  [1,2] " parses as an array. The parse
            // builds a new token, so no clone is needed. Malformed JSON throws from Parse.
            var unwrappedString = Value.Value<string>().Trim();
            // Anything shorter than two characters cannot hold a pair of braces or brackets.
            if (unwrappedString.Length >= 2)
            {
              var firstChar = unwrappedString.First();
              var lastChar = unwrappedString.Last();

              // try to parse a string containing an object or a list
              if (firstChar == '{' && lastChar == '}')
                return JObject.Parse(unwrappedString);
              if (firstChar == '[' && lastChar == ']')
                return JArray.Parse(unwrappedString);
            }
            // Other strings, and scalar types such as numbers or booleans, end in the exception
            // below.
            break;
          }
      }
      throw new InvalidOperationException("Can't extract an object.");
    }

    /// <summary>
    /// JSON string representation.
    /// </summary>
    private string FormatValue()
    {
      switch (ValueType)
      {
        case JTokenType.None:
          // A section with no value prints as null.
          return "null";

        case JTokenType.Object:
          // Objects are printed from a cloned copy.
          return ExtractObject().ToString(Formatting.None);

        default:
          return Value.ToString(Formatting.None);
      }
    }
  }
}
