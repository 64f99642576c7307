/*
 * Holds one advanced property of the Wi-Fi adapter: its display name, default value and current
 * value, compared by value over all three strings. Two instances are equal only when each pair of
 * strings matches ordinally, with null matching null. The hash combines the same three strings, so
 * equal instances hash alike.
 */
using System;
using System.Collections.Generic;

namespace WiFi.Core.Imp.Service.Windows.Management.Data
{
    internal struct WifiDeviceAdvancedProperty : IEquatable<WifiDeviceAdvancedProperty>
    {
        public string DisplayName { get; set; }

        public string DefaultValue { get; set; }

        public string ActualValue { get; set; }

        public override string ToString()
        {
            return $"WifiDeviceAdvancedProperty {{ DisplayName = {DisplayName}, DefaultValue = {DefaultValue}, ActualValue = {ActualValue} }}";
        }

        public static bool operator !=(WifiDeviceAdvancedProperty left, WifiDeviceAdvancedProperty right)
        {
            return !(left == right);
        }

        public static bool operator ==(WifiDeviceAdvancedProperty left, WifiDeviceAdvancedProperty right)
        {
            return left.Equals(right);
        }

        public override int GetHashCode()
        {
            // Each string's hash is added after the running total is multiplied by a fixed
            // constant. This means swapping DefaultValue and ActualValue usually changes the hash,
            // and a null string contributes 0.
            return (EqualityComparer<string>.Default.GetHashCode(DisplayName) * -1521134295
                    + EqualityComparer<string>.Default.GetHashCode(DefaultValue)) * -1521134295
                   + EqualityComparer<string>.Default.GetHashCode(ActualValue);
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of any other type gives false.
            return obj is WifiDeviceAdvancedProperty other && Equals(other);
        }

        #region Implementation of IEquatable<WifiDeviceAdvancedProperty>

        public bool Equals(WifiDeviceAdvancedProperty other)
        {
            return EqualityComparer<string>.Default.Equals(DisplayName, other.DisplayName) &&
                   EqualityComparer<string>.Default.Equals(DefaultValue, other.DefaultValue) &&
                   EqualityComparer<string>.Default.Equals(ActualValue, other.ActualValue);
        }

        #endregion
    }
}
