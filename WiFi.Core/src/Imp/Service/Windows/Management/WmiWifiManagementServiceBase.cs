/*
 * Declares the WMI adapter operations each vendor service must supply, plus the shared WMI queries
 * those services use. Each protected lookup runs a WQL query over all entries of one adapter
 * class. It returns the first object that a caller-supplied filter accepts, or null when none
 * does. The advanced-property helper reads MSFT_NetAdapterAdvancedPropertySettingData rows and
 * keeps those whose instance ID belongs to a given adapter GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using WiFi.Core.Imp.Service.Windows.Management.Data;

namespace WiFi.Core.Imp.Service.Windows.Management
{
    internal abstract class WmiWifiManagementServiceBase : IWmiWifiManagementService
    {
        #region IWmiWifiManagementService Members

        public abstract Guid FindWifiDeviceGuid();

        public abstract string FindWifiDeviceId();

        public abstract int FindWifiDeviceIndex();

        public abstract string FindWifiDeviceState();

        public abstract byte[] FindWifiDeviceMacAddress();

        public abstract string GetWiFiDriverSysFilePath();

        public abstract int FindWifiDeviceIndex(Guid wifiGuid);

        public abstract string FindWifiDeviceDescription();

        public abstract List<WifiDeviceAdvancedProperty> GetWifiDeviceAdvancedProperties();

        public abstract bool EnableWiFi(Guid wifiGuid);

        public abstract bool DisableWiFi(Guid wifiGuid);

        public abstract bool IpRelease(int index);

        public abstract bool IpRenew(int index);

        #endregion

        protected static ManagementObject GetWiFiManagementObjectFromNetworkAdapter(Func<ManagementObject, bool> filterFunc)
        {
            // Applies the filter to Win32_NetworkAdapter entries in the order WMI returns them, so
            // when several adapters match, the first one wins.
            using (ManagementObjectSearcher searcher =
                new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_NetworkAdapter"))
            {
                using (ManagementObjectCollection moc = searcher.Get())
                {
                    return moc
                        .OfType<ManagementObject>()
                        .FirstOrDefault(filterFunc);
                }
            }
        }

        protected static ManagementObject GetWiFiManagementObjectFromMsftNetAdapter(Func<ManagementObject, bool> filterFunc)
        {
            // Uses the same first-match rule as above, over MSFT_NetAdapter in root\StandardCimv2.
            return new ManagementObjectSearcher(@"root\StandardCimv2", "SELECT * FROM MSFT_NetAdapter")
                   .Get()
                   .OfType<ManagementObject>()
                   .FirstOrDefault(filterFunc);
        }

        private static IEnumerable<ManagementObject> GetWiFiManagementObjectsFromMsftNetAdapterAdvancedPropertySettingData(Func<ManagementObject, bool> filterFunc)
        {
            // The Where is lazy, so the filter runs only when the caller enumerates the result.
            return new ManagementObjectSearcher(@"root\StandardCimv2", "SELECT * FROM MSFT_NetAdapterAdvancedPropertySettingData")
                   .Get()
                   .OfType<ManagementObject>()
                   .Where(filterFunc);
        }

        protected List<WifiDeviceAdvancedProperty> GetWifiDeviceAdvancedPropertiesInternal(Guid deviceGuid)
        {
            Func<ManagementObject, bool> FilterFunc(Guid guid)
            {
                return (ManagementObject managementObject) =>
                {
                    // Rows without an InstanceID or a RegistryKeyword are skipped.
                    if (managementObject["InstanceID"] == null ||
                        managementObject["RegistryKeyword"] == null)
                    {
                        return false;
                    }

                    string registryKeyword = managementObject["RegistryKeyword"].ToString();
                    // The code expects InstanceID to be the adapter GUID followed by "::" and the
                    // keyword, so removing that suffix leaves the GUID. With keyword X,
                    // "{guid}::X" becomes "{guid}". A remainder that is not a GUID makes
                    // Guid.Parse throw.
                    return Guid.Parse(managementObject["InstanceID"]
                                              .ToString()
                                              .Replace($"::{registryKeyword}",
                                                       string.Empty)) == guid;
                };
            }

            // A null DefaultDisplayValue is kept as null, while DisplayName and DisplayValue are
            // converted without a null check.
            return GetWiFiManagementObjectsFromMsftNetAdapterAdvancedPropertySettingData(FilterFunc(deviceGuid))
                   .Select(property => new WifiDeviceAdvancedProperty
                   {
                       DisplayName = property["DisplayName"].ToString(),
                       DefaultValue = property["DefaultDisplayValue"]?.ToString(),
                       ActualValue = property["DisplayValue"].ToString()
                   })
                   .ToList();
        }
    }
}
