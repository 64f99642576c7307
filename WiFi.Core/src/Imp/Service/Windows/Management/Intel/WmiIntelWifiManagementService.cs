/*
 * Finds the Intel or Killer Wi-Fi adapter through WMI and reads or changes it. Two WMI classes are
 * searched: Win32_NetworkAdapter in root\CIMV2 for GUID, index, PNP ID and MAC, and
 * MSFT_NetAdapter in root\StandardCimv2 for interface GUID, state, description, driver path, and
 * enable or disable. In both, the first entry whose description contains one of DefaultTokens is
 * chosen. Several lookups try the first class and fall back to the second. IP lease calls use the
 * Win32_NetworkAdapterConfiguration row whose Index equals the adapter's index, and WMI method
 * calls count a return value of 0 as success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Types.Extensions.String;
using WiFi.Core.Imp.Service.Windows.Management.Data;

namespace WiFi.Core.Imp.Service.Windows.Management.Intel
{
    internal sealed class WmiIntelWifiManagementService : WmiWifiManagementServiceBase
    {
        /// <summary>
        /// These substrings are matched case-insensitively anywhere in an adapter's description,
        /// and one hit is enough. Adding a token widens every lookup in this class.
        /// </summary>
        internal static readonly List<string> DefaultTokens;

        static WmiIntelWifiManagementService()
        {
            DefaultTokens = new List<string>
            {
                    "Intel(R) Wireless",
                    "Intel(R) Wifi",
                    "Intel(R) Wi-Fi",
                    "Killer(R)",
                    "Killer(TM)"
            };
        }

        #region Overrides of WmiWifiManagementServiceBase

        public override Guid FindWifiDeviceGuid()
        {
            using (ManagementObject wifiManagementObj =
                    GetWiFiManagementObjectFromNetworkAdapter(IntelWifiManagementObjectFromNetworkAdapterFilterFunc()))
            {
                // The GUID property is tried first. When it is null, or no Win32_NetworkAdapter
                // entry matches, MSFT_NetAdapter's InterfaceGuid is used instead. A malformed GUID
                // string makes Guid.Parse throw.
                if (wifiManagementObj?["GUID"] != null)
                {
                    return Guid.Parse(wifiManagementObj["GUID"].ToString());
                }

                using (ManagementObject msftNetAdapterObj =
                        GetWiFiManagementObjectFromMsftNetAdapter(IntelWifiManagementObjectFromMsftNetAdapterFilterFunc()))
                {
                    if (msftNetAdapterObj?["InterfaceGuid"] != null)
                    {
                        return Guid.Parse(msftNetAdapterObj["InterfaceGuid"].ToString());
                    }
                }

                // Guid.Empty means neither class has a matching adapter with a GUID.
                return Guid.Empty;
            }
        }

        public override string FindWifiDeviceId()
        {
            using (ManagementObject wifiManagementObj =
                GetWiFiManagementObjectFromNetworkAdapter(IntelWifiManagementObjectFromNetworkAdapterFilterFunc()))
            {
                return
                    wifiManagementObj?["PNPDeviceID"]
                        ?.ToString();
            }
        }

        public override int FindWifiDeviceIndex()
        {
            using (ManagementObject wifiManagementObj =
                GetWiFiManagementObjectFromNetworkAdapter(IntelWifiManagementObjectFromNetworkAdapterFilterFunc()))
            {
                // -1 means there is no matching adapter or no Index value.
                // FindWifiDeviceIndex(Guid) uses int.MinValue for a miss instead.
                return wifiManagementObj?["Index"] ==
                       null
                               ? -1
                               : int.Parse(wifiManagementObj["Index"].ToString());
            }
        }

        public override string FindWifiDeviceState()
        {
            // A missing adapter yields null, because the null-conditional index skips the ToString
            // call.
            return GetWiFiManagementObjectFromMsftNetAdapter(IntelWifiManagementObjectFromMsftNetAdapterFilterFunc())
                ?["State"].ToString();
        }

        public override byte[] FindWifiDeviceMacAddress()
        {
            string macAddressString = GetWiFiManagementObjectFromNetworkAdapter(IntelWifiManagementObjectFromNetworkAdapterFilterFunc())
                    ?["MACAddress"]
                    ?.ToString();

            // The colon separators are stripped before the string reaches FromHexString, so
            // "00:11:22:33:44:55" is passed on as "001122334455".
            if (macAddressString != null)
            {
                return macAddressString.Replace(":",
                                                string.Empty)
                                       .FromHexString()
                                       .ToArray();
            }

            // The MSFT_NetAdapter fallback reads PermanentAddress and passes it to FromHexString
            // without stripping anything. The result is null when neither class has a match.
            macAddressString = GetWiFiManagementObjectFromMsftNetAdapter(IntelWifiManagementObjectFromMsftNetAdapterFilterFunc())
                ?["PermanentAddress"]
                ?.ToString();

            return macAddressString?.FromHexString()
                                   .ToArray();
        }

        /// <summary>
        /// The driver path comes from MSFT_NetAdapter's DriverName, or is null when no adapter
        /// matches.
        /// </summary>
        public override string GetWiFiDriverSysFilePath()
        {
            return GetWiFiManagementObjectFromMsftNetAdapter(IntelWifiManagementObjectFromMsftNetAdapterFilterFunc())
                ?["DriverName"]
                ?.ToString();
        }

        public string GetWifiProperty(string propertyName)
        {
            // Reads the property from the adapter entry first. If that gives null or an unknown
            // property, it tries the adapter's configuration row, and returns null when neither
            // has the property.
            string propertyValue = TryGetProperty(GetWiFiManagementObjectFromNetworkAdapter(
                                                                                            IntelWifiManagementObjectFromNetworkAdapterFilterFunc()),
                                                  propertyName);

            if (propertyValue == null)
            {
                propertyValue = TryGetProperty(GetWiFiConfigurationManagementObject(),
                                               propertyName);
            }

            return propertyValue;
        }

        #region Overrides of WmiWifiManagementServiceBase

        public override int FindWifiDeviceIndex(Guid wifiGuid)
        {
            using (ManagementObject wifiManagementObj =
                    GetWiFiManagementObjectFromNetworkAdapter(IntelWifiManagementObjectFromNetworkAdapterFilterFunc()))
            {
                // int.MinValue marks a miss here: no matching adapter, or a GUID that is not equal
                // to wifiGuid.
                if (wifiManagementObj == null)
                    return int.MinValue;

                if (wifiManagementObj["GUID"] != null &&
                    Guid.Parse(wifiManagementObj["GUID"].ToString()) == wifiGuid)
                {
                    return int.Parse(wifiManagementObj["Index"].ToString());
                }

                using (ManagementObject msftNetAdapterObj =
                        GetWiFiManagementObjectFromMsftNetAdapter(IntelWifiManagementObjectFromMsftNetAdapterFilterFunc())
                       )
                {
                    if (msftNetAdapterObj == null)
                        return int.MinValue;

                    if (msftNetAdapterObj["InterfaceGuid"] != null &&
                        Guid.Parse(msftNetAdapterObj["InterfaceGuid"].ToString())
                        == wifiGuid)
                    {
                        // A GUID match on the MSFT_NetAdapter side still takes the index from the
                        // Win32_NetworkAdapter entry found above, which is known to be non-null at
                        // this point.
                        return int.Parse(wifiManagementObj["Index"].ToString());
                    }

                    return int.MinValue;
                }
            }
        }

        public override string FindWifiDeviceDescription()
        {
            // Reads only from MSFT_NetAdapter, so it does not need the native Wi-Fi interface; it
            // gives null when no adapter matches.
            ManagementObject managementObject =
                GetWiFiManagementObjectFromMsftNetAdapter(IntelWifiManagementObjectFromMsftNetAdapterFilterFunc());

            return managementObject?["InterfaceDescription"]?.ToString();
        }

        public override List<WifiDeviceAdvancedProperty> GetWifiDeviceAdvancedProperties()
        {
            // Resolves the GUID first. With no adapter it passes Guid.Empty, which the base filter
            // then compares against each property row's GUID.
            Guid deviceGuid = FindWifiDeviceGuid();

            return GetWifiDeviceAdvancedPropertiesInternal(deviceGuid);
        }

        public override bool EnableWiFi(Guid wifiGuid)
        {
            // 0 maps to true and any other code to false. A missing adapter or return value throws
            // from InvokeMethod instead.
            uint response = InvokeMethod<uint>("Enable",
                                               wifiGuid);

            return response == 0;
        }

        public override bool DisableWiFi(Guid wifiGuid)
        {
            uint response = InvokeMethod<uint>("Disable",
                                               wifiGuid);

            return response == 0;
        }

        public override bool IpRelease(int index)
        {
            // DHCP release and renew run against the configuration row for the given index, not
            // against the adapter row.
            uint response = InvokeConfigMethod<uint>("ReleaseDHCPLease",
                                                     index);

            return response == 0;
        }

        public override bool IpRenew(int index)
        {
            uint response = InvokeConfigMethod<uint>("RenewDHCPLease",
                                                     index);

            return response == 0;
        }

        #endregion

        /// <summary>
        /// Turns a ManagementException, such as the one raised for a property the WMI class lacks,
        /// into null, so GetWifiProperty can try its next source.
        /// </summary>
        private static string TryGetProperty(ManagementObject managementObject, string propertyName)
        {
            try
            {
                return managementObject?[propertyName]?.ToString();
            }
            catch (ManagementException)
            {
                return null;
            }
        }

        /// <summary>
        /// Without an index, the index comes from the adapter lookup. That returns null if no
        /// adapter matches.
        /// </summary>
        private static ManagementObject GetWiFiConfigurationManagementObject(int? cardIndex = null)
        {
            using (ManagementObject networkAdapterManagementObject =
                    GetWiFiManagementObjectFromNetworkAdapter(
                                                              IntelWifiManagementObjectFromNetworkAdapterFilterFunc())
                   )
            {
                // The adapter lookup matters only when no index is given; a given index is used as
                // it is.
                if (cardIndex == null)
                {
                    if (networkAdapterManagementObject == null)
                    {
                        return null;
                    }

                    cardIndex = int.Parse(networkAdapterManagementObject["Index"].ToString());
                }

                // The index is formatted straight into the WQL query. The first configuration row
                // with that Index is returned, or null when there is none.
                using (ManagementObjectSearcher searcher =
                        new ManagementObjectSearcher(@"root\CIMV2",
                                                     $"SELECT * FROM Win32_NetworkAdapterConfiguration WHERE Index = {cardIndex}")
                       )
                {
                    using (ManagementObjectCollection wifiConfigurationCollection = searcher.Get())
                    {
                        return wifiConfigurationCollection
                               .OfType<ManagementObject>()
                               .FirstOrDefault();
                    }
                }
            }
        }
        
        /// <summary>
        /// Calls the named method with no arguments on the matched MSFT_NetAdapter entry and casts
        /// its ReturnValue to TRetType. The cast unboxes, so TRetType must match the boxed type
        /// exactly; a uint unboxed as int would throw InvalidCastException.
        /// </summary>
        private static TRetType InvokeMethod<TRetType>(string methodName, Guid wifiGuid)
        {
            using (ManagementObject wifiManagementObj = GetWiFiManagementObjectFromMsftNetAdapter(IntelWifiManagementObjectFromMsftNetAdapterFilterFunc()))
            {
                var invokeMethodResults = wifiManagementObj?.InvokeMethod(methodName,
                                                                          null,
                                                                          null);

                // Both a missing adapter and a method without a ReturnValue end here with
                // InvalidOperationException.
                if (invokeMethodResults?["ReturnValue"] == null)
                {
                    throw new InvalidOperationException($"{methodName} has no return type.");
                }

                return (TRetType) invokeMethodResults["ReturnValue"];
            }
        }

        /// <summary>
        /// Follows the same pattern as InvokeMethod, but calls the method on the
        /// Win32_NetworkAdapterConfiguration row for the given index.
        /// </summary>
        private static TRetType InvokeConfigMethod<TRetType>(string methodName, int index)
        {
            using (ManagementObject configManagementObject = GetWiFiConfigurationManagementObject(index))
            {
                var invokeMethodResults = configManagementObject?.InvokeMethod(methodName,
                                                                          null,
                                                                          null);

                if (invokeMethodResults?["ReturnValue"] == null)
                {
                    throw new InvalidOperationException($"{methodName} has no return type.");
                }

                return (TRetType) invokeMethodResults["ReturnValue"];
            }
        }

        private static Func<ManagementObject, bool> IntelWifiManagementObjectFromMsftNetAdapterFilterFunc()
        {
            // Matches MSFT_NetAdapter entries by DriverDescription. A null description turns the
            // IndexOf chain into a null int?, and null > -1 is false, so such an entry never
            // matches.
            return (ManagementObject wifiManagementObj) => DefaultTokens.Any(token => wifiManagementObj["DriverDescription"]
                                                                          ?.ToString()
                                                                          .IndexOf(token,
                                                                                   StringComparison.InvariantCultureIgnoreCase)
                                                                          > -1);
        }

        private static Func<ManagementObject, bool> IntelWifiManagementObjectFromNetworkAdapterFilterFunc()
        {
            return (ManagementObject managementObject) =>
            {
                bool hasDescriptionToken = DefaultTokens.Any(token => managementObject["Description"]
                                                                         ?.ToString()
                                                                         .IndexOf(token,
                                                                                  StringComparison.InvariantCultureIgnoreCase)
                                                                     > -1);

                // Entries without a token are rejected at once. Entries with a token also need a
                // GUID or MAC address, so an entry that carries the name but neither identifier is
                // skipped.
                if (!hasDescriptionToken)
                {
                    return hasDescriptionToken;
                }
                return managementObject["GUID"] != null ||
                       managementObject["MACAddress"] != null;
            };
        }

        #endregion
    }
}
