using System;

namespace WiFi.Core.Api.Service.Info.Data
{
    /// <summary>
    /// Holds the PHY and MAC versions.
    /// </summary>
    public sealed class HwInfo : IEquatable<HwInfo>
    {
        /// <summary>
        /// A tuple of the values of MAC verion: Major Minor and Step.
        /// </summary>
        public (int Major, int Minor, bool Step) MacInfo { get; set; }

        /// <summary>
        /// A tuple of the values of PHY verion: Major Minor and Step.
        /// </summary>
        public (int Major, int Minor, bool Step) PhyInfo { get; set; }

        /// <summary>
        /// Two instances are equal when both their MAC and PHY tuples match field by field.
        /// </summary>
        public bool Equals(HwInfo hwInfo)
        {
            if (hwInfo is null)
            {
                return false;
            }

            if (ReferenceEquals(this, hwInfo))
            {
                return true;
            }

            return this.MacInfo.Equals(hwInfo.MacInfo) && this.PhyInfo.Equals(hwInfo.PhyInfo);
        }

        /// <summary>
        /// Any object that is not an HwInfo, including null, compares as unequal.
        /// </summary>
        public override bool Equals(object hwInfo)
        {
            if (ReferenceEquals(this, hwInfo))
            {
                return true;
            }

            return hwInfo is HwInfo hwInfo1 && this.Equals(hwInfo1);
        }

        /// <summary>
        /// Built from the same two tuples that Equals compares, so equal instances get equal
        /// hashes. The multiply by 397 keeps swapped MAC and PHY values from giving the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return this.MacInfo.GetHashCode() * 397 ^ this.PhyInfo.GetHashCode();
            }
        }

        /// <summary>
        /// Calls the static object.Equals, which treats two nulls as equal and one null as unequal
        /// before it calls the override.
        /// </summary>
        public static bool operator ==(HwInfo first, HwInfo second)
        {
            return Equals(first, second);
        }

        public static bool operator !=(HwInfo first, HwInfo second)
        {
            return !Equals(first, second);
        }
    }
}
