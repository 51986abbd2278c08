using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Foundation.Tracking.Distribution
{
	/// <summary>
	/// Track event stream policy
	/// </summary>
	[DebuggerDisplay("BatchLimit = {BatchLimit}, MaxSendAttempts = {MaxSendAttempts}, MaxBufferQuiescence = {MaxBufferQuiescence:g}, Longevity = {Longevity:g}")]
	public class DistributionPolicy : IEquatable<DistributionPolicy>
	{
		/// <summary>
		/// Largest number of records per batch; it also sets how many stored records are pulled
		/// back per retrieval round.
		/// </summary>
		public int BatchLimit { get; [UsedImplicitly] set; }
		/// <summary>
		/// Stored records whose send count has reached this value are no longer retrieved for
		/// resending.
		/// </summary>
		public int MaxSendAttempts { get; [UsedImplicitly] set; }
		public TimeSpan MaxBufferQuiescence { get; [UsedImplicitly] set; }
		/// <summary>
		/// Maximum age of a stored record, measured from its When, beyond which it is no longer
		/// retrieved.
		/// </summary>
		public TimeSpan Longevity { get; [UsedImplicitly] set; }


		public static bool operator ==([CanBeNull] DistributionPolicy left, [CanBeNull] DistributionPolicy right)
		{
			// Routes to the static Equals so that comparing against null never dereferences an
			// operand.
			return Equals(left, right);
		}

		public static bool operator !=([CanBeNull] DistributionPolicy left, [CanBeNull] DistributionPolicy right)
		{
			return !Equals(left, right);
		}

		/// <summary>
		/// 	Indicates whether the current object is equal to another object of the
		/// 	same type.
		/// </summary>
		/// <param name="left">
		/// 	First object to compare with the other.
		/// </param>
		/// <param name="right">
		/// 	Second object to compare with the other.
		/// </param>
		/// <returns>
		/// 	<see langword = "true" /> if the <see langword = "left" /> parameter is equal to <see langword = "right" /> parameter;
		/// 	otherwise, <see langword = "false" />.
		/// </returns>
		[Pure]
		public static bool Equals([CanBeNull] DistributionPolicy left, [CanBeNull] DistributionPolicy right)
		{
			// Covers the case where both sides are null as well as the same instance.
			if (ReferenceEquals(left, right))
				return true;
			if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
				return false;

			return left.Equals(right);
		}

		/// <summary>
		/// 	Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// 	<see langword="true" /> if the specified object  is equal to the current object; otherwise, <see langword="false" />.
		/// </returns>
		/// <param name="obj">
		/// 	The object to compare with the current object. 
		/// </param>
		/// <filterpriority>2</filterpriority>
		[Pure]
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;

			var distributionPolicy = obj as DistributionPolicy;

			// An object of any other type, or null, is never equal.
			return distributionPolicy != null && Equals(distributionPolicy);
		}

		/// <summary>
		/// 	Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// 	A hash code for the current <see cref="System.Object"/>.
		/// </returns>
		[Pure]
		public override int GetHashCode()
		{
			// Must combine exactly the four fields compared in Equals; a field added to one
			// without the other breaks hashing-based collections.
			return (((BatchLimit * 397) ^ MaxSendAttempts) * 397 ^ MaxBufferQuiescence.GetHashCode()) * 397 ^ Longevity.GetHashCode();
		}

		/// <summary>
		///   Retrieves the properties and fields from this instance and places them into the specified variables.
		/// </summary>
		/// 
		/// <param name="longevity">
		///   When this method returns, contains the value of the <see cref="Longevity"/> field of this instance.
		/// </param>
		/// 
		/// <param name="maxSendAttempts">
		///   When this method returns, contains the value of the <see cref="MaxSendAttempts"/> field of this instance.
		/// </param>
		public void Deconstruct(out TimeSpan longevity, out int maxSendAttempts)
		{
			// Lets Retent deconstruct only the two values that its storage filter needs.
			maxSendAttempts = MaxSendAttempts;
			longevity = Longevity;
		}

		/// <summary>
		///   Retrieves the properties and fields from this instance and places them into the specified variables.
		/// </summary>
		/// 
		/// <param name="batchLimit">
		///   When this method returns, contains the value of the <see cref="BatchLimit"/> field of this instance.
		/// </param>
		/// 
		/// <param name="maxSendAttempts">
		///   When this method returns, contains the value of the <see cref="MaxSendAttempts"/> field of this instance.
		/// </param>
		/// 
		/// <param name="maxBufferQuiescence">
		///   When this method returns, contains the value of the <see cref="MaxBufferQuiescence"/> field of this instance.
		/// </param>
		/// 
		/// <param name="longevity">
		///   When this method returns, contains the value of the <see cref="Longevity"/> field of this instance.
		/// </param>
		public void Deconstruct(out int batchLimit, out int maxSendAttempts, out TimeSpan maxBufferQuiescence, out TimeSpan longevity)
		{
			batchLimit = BatchLimit;
			maxSendAttempts = MaxSendAttempts;
			maxBufferQuiescence = MaxBufferQuiescence;
			longevity = Longevity;
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
		/// </returns>
		/// <param name="other">
		/// An object to compare with this object.
		/// </param>
		[Pure]
		public bool Equals([CanBeNull] DistributionPolicy other)
		{
			if (ReferenceEquals(null, other))
				return false;

			// Value equality over all four settings, so two separately built policies with equal
			// limits compare equal.
			return BatchLimit == other.BatchLimit && MaxSendAttempts == other.MaxSendAttempts
				&& MaxBufferQuiescence == other.MaxBufferQuiescence && Longevity == other.Longevity;
		}
	}
}
