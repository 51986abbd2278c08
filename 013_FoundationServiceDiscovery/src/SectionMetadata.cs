using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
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
	/// Metadata has these parts: 1) an identifier by which data is available (usually, the storage key holding this metadata), 2) metadata contents, any JSON object with fields described below.
	/// This object does not require existance of sections in order for this metadata to have HasValue == true and contain metadata 'contents'.
	///
	/// Note: this is an aggregate snapshot definition; the child sections use <see cref="SectionMetadata"/> for their own metadata.
  /// </summary>
	/// <example>
	/// {
	///    "key":"service/service-configuration",                <-- set in metadata.Key
	///    "id":"3.4.6",                                         <-- from metadata.Token["id"], or via metadata.Id (scalar)
	///    "timestamp":"2016-02-01T00:55:11Z"                    <-- from metadata.Token["timestamp"], or via metadata.GeneratedAt (scalar)
	/// }
	/// </example>
	[DataContract(Name = "metadata", Namespace = "urn:vpn/sd")]
	[ObjectFormatterHint(MarkupType.Json, Compression = MarkupCompression.None, Secure = true)]
	public sealed class SectionMetadata : Common.ICloneable<SectionMetadata>, IEquatable<SectionMetadata>
	{
		/// <summary>
		/// These are the field names read from and written into Token.
		/// </summary>
		internal const string IdKey = "id";
		internal const string TimestampKey = "timestamp";

		#region Untyped representation

		[DataMember(Name = "key")]
    public string Key { get; internal set; }

    /// <summary>
    /// Raw metadata JSON. The typed fields take precedence and are filled lazily from it when they
    /// are null.
    /// </summary>
    internal JToken Token { get; set; }

    [DataMember(Name = "any")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string TokenJson
    {
      // Serialized as compact JSON text under "any".
      get { return Token?.ToString(Formatting.None); }
      set
      {
        if (value == null)
        {
          Token = null;
        }
        else
        {
          Token = JToken.Parse(value);
        }
      }
    }

    #endregion

    #region ID

    /// <summary>
    /// Section identifier. Entity is in metadata under '/meta/id'. Metadata._id and Token are separate, see struct header for more.
    /// Returns null if no ID is found in either.
    /// </summary>
    public string Id
    {
      get
      {
        // Only an object token is consulted, and only while _id is null. Once an id is cached,
        // later changes to Token do not affect it.
        if (_id == null && Token != null && Token.Type == JTokenType.Object)
        {
          // lazy-try-load from untyped token
          var value = ((JObject) Token)["id"];
          if (value != null)
          {
            // Scalars take their string form, e.g. 7 becomes "7". Booleans, floats, objects and
            // arrays take compact JSON, e.g. true becomes "true".
            switch (value.Type)
            {
              case JTokenType.Integer:
              case JTokenType.String:
              case JTokenType.Date:
              case JTokenType.Raw:
              case JTokenType.Guid:
              case JTokenType.Uri:
                _id = value.Value<string>();
                break;

              default:
                _id = value.ToString(Formatting.None);
                break;

              // A JSON null leaves Id null, and the token is read again on every call.
              case JTokenType.Null:
                break;
            }
          }
        }
        return _id;
      }
      internal set
      {
        // Writes both the field and Token so they agree. A Token that is not an object is left
        // untouched.
        _id = value;
        if (Token == null)
          Token = new JObject();
        if (Token.Type == JTokenType.Object)
          ((JObject) Token)["id"] = value;
      }
    }

    /// <summary>
    /// Manages <see cref="Id"/> value. Can be null (inherit).
    /// </summary>
    [DataMember(Name = "id")]
    private string _id;

    /// <summary>
    /// Manages <see cref="GeneratedAt"/> value. Can be null (inherit).
    /// </summary>
    [DataMember(Name = "ts")]
    // Left out of JSON, where a TimeOffset cannot be built: the getter reads it again from Token.
    [JsonIgnore]
    private TimeOffset _generatedAt;

    /// <summary>
    /// Manages <see cref="ExpiresAt"/> value. Can be null (inherit).
    /// </summary>
    [DataMember(Name = "exp")]
    // Left out of JSON, where a TimeOffset cannot be built: the getter reads it again from Token.
    [JsonIgnore]
    private TimeOffset _expiresAt;

    #endregion

    #region GeneratedAt

    /// <summary>
    /// Timestamp when this entity was generated. Entity is in metadata under '/meta/timestamp'. Metadata._generatedAt and Token are separate, see struct header for more.
    /// Returns null if no value is found in either.
    /// </summary>
    public TimeOffset GeneratedAt
    {
      get
      {
        // Integers are Unix seconds, e.g. 1454288111 is 2016-02-01T00:55:11Z. A string that is not
        // ISO 8601 UTC leaves the value null and is retried on every call.
        if (_generatedAt == null && Token != null && Token.Type == JTokenType.Object)
        {
          // lazy-try-load from untyped token
          var value = ((JObject)Token)[TimestampKey];
          if (value != null)
          {
            switch (value.Type)
            {
              case JTokenType.Integer:
                _generatedAt = Common.Chrono.FromUnixTimeSeconds(value.Value<long>());
                break;

              case JTokenType.String:
                DateTimeOffset parsed;
                if (Common.Chrono.TryParseIso8601Utc(value.Value<string>(), out parsed))
                  _generatedAt = parsed;
                break;

              case JTokenType.Date:
                _generatedAt = value.Value<DateTime>().ToUniversalTime();
                break;

              default:
                // Other token types return null without caching anything.
                return null;
            }
          }
        }
        return _generatedAt;
      }
      internal set
      {
        _generatedAt = value;
        if (Token == null)
          Token = new JObject();
        if (Token.Type == JTokenType.Object)
          ((JObject)Token)[TimestampKey] = Common.Chrono.ToUnixTimeSeconds(value);
      }
    }

    public TimeOffset ExpiresAt
    {
      get
      {
        // Reads "expires". Integers here are Unix milliseconds, unlike GeneratedAt: 1454288111000
        // is the same instant as 1454288111 seconds.
        if (_expiresAt == null && Token != null && Token.Type == JTokenType.Object)
        {
          // lazy-try-load from untyped token
          var value = ((JObject)Token)["expires"];
          if (value != null)
          {
            switch (value.Type)
            {
              case JTokenType.Integer:
                _expiresAt = Common.Chrono.FromUnixTimeMilliseconds(value.Value<long>());
                break;

              case JTokenType.String:
                DateTimeOffset parsed;
                if (Common.Chrono.TryParseIso8601Utc(value.Value<string>(), out parsed))
                  _expiresAt = parsed;
                break;

              case JTokenType.Date:
                _expiresAt = value.Value<DateTime>().ToUniversalTime();
                break;

              default:
                return null;
            }
          }
        }
        return _expiresAt;
      }
      internal set
      {
        _expiresAt = value;
        if (Token == null)
          Token = new JObject();
        if (Token.Type == JTokenType.Object)
          ((JObject)Token)["expires"] = Common.Chrono.ToUnixTimeMilliseconds(value);
      }
    }

    #endregion

    /// <summary>
    /// Outside code builds instances through Create.
    /// </summary>
    internal SectionMetadata()
    {
    }

    #region Initializers

    public static SectionMetadata Create(string key)
    {
      // Without a token, Id, GeneratedAt and ExpiresAt stay null until they are set.
      return new SectionMetadata {Key = Check.NotEmpty(key, nameof(key))};
    }

    public static SectionMetadata Create(string key, JToken token)
    {
      Check.NotNull(token, nameof(token));
      Check.NotEmpty(key, nameof(key));

      // Deep-cloned so later edits to the caller's token do not leak into this metadata.
      var token2 = token.DeepClone();

      return new SectionMetadata {Key = key, Token = token2};
    }

    /// <summary>
    /// Returns a copy, so callers cannot edit this instance's Token.
    /// </summary>
    public JToken AsToken() => Token?.DeepClone();

    #endregion

    public override string ToString()
    {
      // Reading GeneratedAt here can lazily fill _generatedAt.
      return string.Format(CultureInfo.InvariantCulture, "[{0}]: {{ '@{1}', {2} }}", Key, GeneratedAt, Token?.Type);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(this, obj))
        return true;
      var other = obj as SectionMetadata;
      return other != null && Equals(other);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Combines the same members that Equals compares, so equal instances hash alike.
        var id = Id;
        var generatedAt = GeneratedAt;
        var expiresAt = ExpiresAt;
        var hashCode = (id != null ? id.GetHashCode() : 0);
        hashCode = (hashCode*397) ^ (generatedAt != null ? generatedAt.GetHashCode() : 0);
        hashCode = (hashCode*397) ^ (expiresAt != null ? expiresAt.GetHashCode() : 0);
        hashCode = (hashCode*397) ^ (Key != null ? Key.GetHashCode() : 0);
        hashCode = (hashCode*397) ^ (Token != null ? JToken.EqualityComparer.GetHashCode(Token) : 0);
        return hashCode;
      }
    }

    public SectionMetadata Clone()
    {
      // Token is deep-copied so setters on the clone cannot alter this instance's Token. Values
      // already cached carry over.
      return new SectionMetadata
      {
        Key = Key,
        Token = Token?.DeepClone(),
        _id = _id,
        _expiresAt = _expiresAt,
        _generatedAt = _generatedAt
      };
    }

    public bool Equals(SectionMetadata other)
    {
      if (ReferenceEquals(null, other))
        return false;
      if (ReferenceEquals(this, other))
        return true;
      // Compares through Id, GeneratedAt and ExpiresAt, so the result does not depend on whether
      // their lazy loads have already run.
      return Id == other.Id && Equals(GeneratedAt, other.GeneratedAt)
        && Equals(ExpiresAt, other.ExpiresAt) && Key == other.Key
        && JToken.EqualityComparer.Equals(Token, other.Token);
    }

    #region Comparers

    /// <summary>
    /// Compares Key only, ordinally and case-sensitively.
    /// </summary>
    private sealed class KeyEqualityComparer : IEqualityComparer<SectionMetadata>
    {
      public bool Equals(SectionMetadata x, SectionMetadata y)
      {
        if (ReferenceEquals(x, y))
          return true;
        if (ReferenceEquals(x, null))
          return false;
        if (ReferenceEquals(y, null))
          return false;
        return string.Equals(x.Key, y.Key, StringComparison.Ordinal);
      }

      public int GetHashCode(SectionMetadata obj)
      {
        // Equals accepts null, but hashing a null instance is rejected here.
        Check.NotNull(obj, nameof(obj));
        return obj.Key?.GetHashCode() ?? 0;
      }
    }

    [IgnoreDataMember]
    public static IEqualityComparer<SectionMetadata> KeyComparer { get; } = new KeyEqualityComparer();

    /// <summary>
    /// Ignores Key and ExpiresAt. Reading Id and GeneratedAt may fill their cached fields. Two
    /// instances with no id and no timestamp compare equal.
    /// </summary>
    private sealed class IdTimestampEqualityComparer : IEqualityComparer<SectionMetadata>
    {
      public bool Equals(SectionMetadata x, SectionMetadata y)
      {
        if (ReferenceEquals(x, y))
          return true;
        if (ReferenceEquals(x, null))
          return false;
        if (ReferenceEquals(y, null))
          return false;
        return string.Equals(x.Id, y.Id, StringComparison.Ordinal) && TimeOffset.Equals(x.GeneratedAt, y.GeneratedAt);
      }

      public int GetHashCode(SectionMetadata obj)
      {
        Check.NotNull(obj, nameof(obj));
        return ((obj.Id?.GetHashCode() ?? 0)*397) ^ (obj.GeneratedAt?.GetHashCode() ?? 0);
      }
    }

    [IgnoreDataMember]
    public static IEqualityComparer<SectionMetadata> IdTimestampComparer { get; } = new IdTimestampEqualityComparer();

    #endregion
  }
}
