namespace WiFi.Core.Imp.Service.Windows.Management
{
    using System;
    using System.Collections.Generic;
    using WiFi.Core.Imp.Service.Windows.Management.Data;

    /// <summary>
    /// Wmi Wifi Service interface
    /// </summary>
    internal interface IWmiWifiManagementService
    {
        /// <summary>
        /// Find wifi device
        /// </summary>
        /// <returns></returns>
        Guid FindWifiDeviceGuid();

        /// <summary>
        /// Find wifi device
        /// </summary>
        /// <returns></returns>
        string FindWifiDeviceId();

        /// <summary>
        /// Find wifi device index
        /// </summary>
        /// <returns></returns>
        int FindWifiDeviceIndex();

        /// <summary>
        /// Returns the device state as text, so callers must compare strings rather than numeric
        /// codes.
        /// </summary>
        string FindWifiDeviceState();

        byte[] FindWifiDeviceMacAddress();

        /// <summary>
        /// Obtains wifi driver path for sys file
        /// </summary>
        /// <returns></returns>
        string GetWiFiDriverSysFilePath();

        /// <summary>
        /// This overload looks up the index of the adapter with the given Guid instead of the one
        /// found by default.
        /// </summary>
        int FindWifiDeviceIndex(Guid wifiGuid);

        string FindWifiDeviceDescription();

        List<WifiDeviceAdvancedProperty> GetWifiDeviceAdvancedProperties();

        bool EnableWiFi(Guid wifiGuid);

        bool DisableWiFi(Guid wifiGuid);

        /// <summary>
        /// IpRelease and IpRenew take the device index, not the Guid; get it from
        /// FindWifiDeviceIndex first.
        /// </summary>
        bool IpRelease(int index);

        bool IpRenew(int index);
    }
}
