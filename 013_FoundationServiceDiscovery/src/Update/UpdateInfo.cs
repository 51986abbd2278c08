/*
 * Describes an available update from the "update_info" section: criticality, version, size, hash,
 * download URI and two waiting periods. The version travels as a string and the periods as
 * seconds, through internal properties. Equality and hashing go through a private comparer that
 * looks only at the five core fields. As a result, two instances that differ only in their
 * abstinence periods compare equal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Foundation.Annotations;

namespace Foundation.ServiceDiscovery.Update
{
	[PublicAPI]
	[DataContract(Name = "update_info", Namespace = "urn:sd")]
	public sealed class UpdateInfo : IEquatable<UpdateInfo>
	{
		private static readonly IEqualityComparer<UpdateInfo> EqualityComparer = new UpdateInfoEqualityComparer();

		/// <summary>
		/// Describes a non-critical 0.0 version with zero size, an empty hash and no URI, returned
		/// when discovery fails.
		/// </summary>
		public static readonly UpdateInfo Default = Create(false, new Version(), 0,
							string.Empty, null);

		[DataMember(Name = "critical", IsRequired = true)]
		public bool IsCritical { get; private set; }

		[IgnoreDataMember]
		public Version Version { get; private set; }

		[DataMember(Name = "size", IsRequired = true)]
		public int Size { get; internal set; }

		[DataMember(Name = "hash", IsRequired = true)]
		public string Hash { get; internal set; }

		[DataMember(Name = "uri", IsRequired = true)]
		public Uri Uri { get; internal set; }

		/// <summary>
		/// Not data members themselves; they are set through the seconds properties below, or left
		/// at zero by Create.
		/// </summary>
		public TimeSpan InstallTimeAbstinence { get; private set; }

		public TimeSpan UpdateTimeAbstinence { get; private set; }

		[DataMember(Name = "version", IsRequired = true)]
		internal string VersionInternal
		{
			get { return Version.ToString(); }
			set
			{
				Version version;
				// An unparseable string such as "1.x" becomes version 0.0 instead of failing
				// deserialization.
				Version = Version.TryParse(value, out version) ? version : new Version();
			}
		}

		/// <summary>
		/// No IsRequired here, so the serializer accepts payloads without these seconds.
		/// </summary>
		[DataMember(Name = "install_time_abstinence")]
		internal long InstallTimeAbstinenceSeconds
		{
			get { return (long) InstallTimeAbstinence.TotalSeconds; }
			set { InstallTimeAbstinence = TimeSpan.FromSeconds(value); }
		}

		[DataMember(Name = "update_time_abstinence")]
		internal long UpdateTimeAbstinenceSeconds
		{
			get { return (long) UpdateTimeAbstinence.TotalSeconds; }
			set { UpdateTimeAbstinence = TimeSpan.FromSeconds(value); }
		}

		public static bool operator ==(UpdateInfo left, UpdateInfo right)
		{
			// The static object.Equals handles nulls and reference identity before calling the
			// instance Equals.
			return Equals(left, right);
		}

		public static bool operator !=(UpdateInfo left, UpdateInfo right)
		{
			return !Equals(left, right);
		}

		public static UpdateInfo Create(bool isCritical, Version version, int size, string hash, Uri uri)
		{
			return new UpdateInfo {IsCritical = isCritical, Version = version, Size = size, Hash = hash, Uri = uri};
		}

		public override bool Equals(object obj)
		{
			var other = obj as UpdateInfo;
			return other != null && Equals(other);
		}

		public override int GetHashCode()
		{
			return EqualityComparer.GetHashCode(this);
		}

		public override string ToString()
		{
			var parameters = new[]
			{
				$"{nameof(IsCritical)}: {IsCritical}",
				$"{nameof(Version)}: {Version}",
				$"{nameof(Size)}: {Size}",
				$"{nameof(Hash)}: {Hash}",
				$"{nameof(Uri)}: {Uri}",
				$"{nameof(InstallTimeAbstinenceSeconds)}: {InstallTimeAbstinenceSeconds}",
				$"{nameof(UpdateTimeAbstinenceSeconds)}: {UpdateTimeAbstinenceSeconds}",
				$"{nameof(UpdateTimeAbstinenceSeconds)}: {UpdateTimeAbstinenceSeconds}"
			};

			return $"[{string.Join(", ", parameters)}]";
		}

		public bool Equals(UpdateInfo other)
		{
			return EqualityComparer.Equals(this, other);
		}

		private sealed class UpdateInfoEqualityComparer : IEqualityComparer<UpdateInfo>
		{
			public bool Equals(UpdateInfo x, UpdateInfo y)
			{
				if (ReferenceEquals(x, y))
				{
					return true;
				}
				if (x == null || y == null)
				{
					return false;
				}

				// Hash is compared ignoring case; Version and Uri use their own equality
				// operators.
				return x.IsCritical == y.IsCritical
						&& x.Version == y.Version
						&& (x.Size == y.Size)
						&& string.Compare(x.Hash, y.Hash, StringComparison.OrdinalIgnoreCase) == 0
						&& x.Uri == y.Uri;
			}

			public int GetHashCode(UpdateInfo obj)
			{
				// Unlike Equals, hashing rejects a null instance.
				Check.NotNull(obj, "obj");
				unchecked
				{
					// Combines fields with the multiply-by-397-and-xor pattern inside unchecked,
					// so overflow wraps instead of throwing; null fields contribute 0.
					var hashCode = obj.IsCritical.GetHashCode();
					hashCode = (hashCode*397) ^ (obj.Version != null ? obj.Version.GetHashCode() : 0);
					hashCode = (hashCode*397) ^ obj.Size.GetHashCode();
					hashCode = (hashCode*397) ^ (obj.Hash != null ? obj.Hash.GetHashCode() : 0);
					hashCode = (hashCode*397) ^ (obj.Uri != null ? obj.Uri.GetHashCode() : 0);
					return hashCode;
				}
			}
		}
	}
}
