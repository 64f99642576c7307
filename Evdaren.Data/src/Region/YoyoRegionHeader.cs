/*
 * Holds a region header (type, subtype, subtype version, length, id, range count and a nested
 * descriptor) and gives it value equality. Two headers are equal when all seven values match. The
 * descriptor is compared through its own Equals. GetHashCode mixes the same seven values, so equal
 * headers always hash alike. The == and != operators go through the same comparison.
 */
using System;

namespace Evdaren.Data.Region
{
	public class YoyoRegionHeader : IEquatable<YoyoRegionHeader>
	{
		public int RegionType { get; set; }

		public int RegionSubType { get; set; }

		public int RegionSubTypeVer { get; set; }

		public int Length { get; set; }

		public int RegionId { get; set; }

		public int NumberOfRanges { get; set; }

		public YoyoRegionHeaderDescriptor HeaderDescriptor { get; set; }

		#region Equal

		public bool Equals(YoyoRegionHeader other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// The static object.Equals returns true when both descriptors are null, false when
			// only one is, and otherwise calls the descriptor's own Equals.
			return Equals(HeaderDescriptor, other.HeaderDescriptor)
			       && Length == other.Length
			       && NumberOfRanges == other.NumberOfRanges
			       && RegionId == other.RegionId
			       && RegionType == other.RegionType
				   && RegionSubType == other.RegionSubType
				   && RegionSubTypeVer == other.RegionSubTypeVer;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// The exact runtime types must match, so an instance of a derived class never equals a
			// base-class instance with the same values.
			if (obj.GetType() != GetType())
				return false;

			return Equals((YoyoRegionHeader)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// A null descriptor adds 0 here. Each later field is folded in as hash*397 XOR
				// field, and unchecked lets the multiplication wrap instead of throwing.
				int hashCode = (HeaderDescriptor != null ? HeaderDescriptor.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ Length;
				hashCode = (hashCode * 397) ^ NumberOfRanges;
				hashCode = (hashCode * 397) ^ RegionId;
				hashCode = (hashCode * 397) ^ RegionType;
				hashCode = (hashCode * 397) ^ RegionSubType;
				hashCode = (hashCode * 397) ^ RegionSubTypeVer;
				return hashCode;
			}
		}

		public static bool operator ==(YoyoRegionHeader left, YoyoRegionHeader right)
		{
			// The static object.Equals handles a null on either side before calling the virtual
			// Equals, so this operator never calls itself.
			return Equals(left, right);
		}

		public static bool operator !=(YoyoRegionHeader left, YoyoRegionHeader right)
		{
			return !Equals(left, right);
		}

		#endregion
	}
}
