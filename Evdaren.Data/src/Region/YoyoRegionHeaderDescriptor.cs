/*
 * Names a region by a version number and a region name, and gives it value equality over just
 * those two values. Equality, hashing and the == and != operators all use the same pair. A null
 * name is handled the same way in each of them.
 */
using System;

namespace Evdaren.Data.Region
{
	public class YoyoRegionHeaderDescriptor : IEquatable<YoyoRegionHeaderDescriptor>
	{
		public int Version { get; set; }

		public string RegionName { get; set; }

		#region Equal

		public bool Equals(YoyoRegionHeaderDescriptor other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// string.Equals treats two null names as equal, and the comparison is ordinal and
			// case-sensitive.
			return string.Equals(RegionName, other.RegionName) && Version == other.Version;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			if (obj.GetType() != GetType())
				return false;

			return Equals((YoyoRegionHeaderDescriptor)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// A null name adds 0, so a null name with version 3 hashes to 0*397 XOR 3 = 3.
				return ((RegionName != null ? RegionName.GetHashCode() : 0) * 397) ^ Version;
			}
		}

		public static bool operator ==(YoyoRegionHeaderDescriptor left, YoyoRegionHeaderDescriptor right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(YoyoRegionHeaderDescriptor left, YoyoRegionHeaderDescriptor right)
		{
			return !Equals(left, right);
		}

		#endregion
	}
}
