/*
 * Presents the current Wi-Fi adapter through one set of methods over five collaborators: native
 * Wi-Fi queries, WMI adapter management, per-device registry values, OID traffic, and the security
 * service that locks and unlocks debug OID handlers. Most calls pass straight to one collaborator.
 * Registry reads and writes first resolve the adapter's GUID, map it to a WMI index, and use that
 * index to address the registry value. The GUID lookup asks the native Wi-Fi service first and
 * falls back to WMI when the driver is reported disabled. This lets enable, disable and registry
 * access still reach a disabled adapter.
 */
using System;
using System.IO;
using WiFi.Core.Api.Service.Exceptions;
using WiFi.Core.Api.Service.Windows.Data;
using WiFi.Core.Api.Service.Windows.Driver;
using WiFi.Core.Imp.Service.Windows.Management;
using WiFi.Core.Imp.Service.Windows.Management.Intel;
using WiFi.Core.Imp.Service.Windows.NativeWifi;
using WiFi.Core.Imp.Service.Windows.Oids;
using WiFi.Core.Imp.Service.Windows.Registry;
using WiFi.Core.Imp.Service.Windows.Security;

namespace WiFi.Core.Imp.Service.Windows.Driver
{
    public sealed class WindowsWiFiDriverService : IWindowsWiFiDriverService, IDisposable
    {
        #region Fields

        private readonly IOidService                   _oidService;
        private readonly INativeWifiService             _nativeWifiService;
        private readonly IWmiWifiManagementService         _wmiWifiManagementService;
        private readonly IWifiRegistryService         _registryService;
        private readonly ISecurityManagementService _securityManagementService;

        #endregion Fields

        #region Methods

        /// <summary>
        /// One OidService goes both into this instance and into the CsrRegisterService used by the
        /// security service. The registry and WMI services are also shared between this instance
        /// and the security service, so these collaborators share state.
        /// </summary>
        public static IWindowsWiFiDriverService CreateNew()
        {
            OidService                 oidService = new OidService();
            WifiRegistryService registryService = new WifiRegistryService();
            WmiIntelWifiManagementService wmiWifiManagementService = new WmiIntelWifiManagementService();
            SecurityManagementService securityManagementService
                    = new SecurityManagementService(registryService,
                                                    new Register.CsrRegisterService(oidService),
                                                    wmiWifiManagementService);


            // NativeWifiService.Current is passed in as it stands rather than built here.
            return new WindowsWiFiDriverService(NativeWifiService.Current,
                                                oidService,
                                                wmiWifiManagementService,
                                                registryService,
                                                securityManagementService);
        }

        internal WindowsWiFiDriverService(INativeWifiService         nativeWifiService,
                                          IOidService                   oidService,
                                          IWmiWifiManagementService         managementService,
                                          IWifiRegistryService         registryService,
                                          ISecurityManagementService securityManagementService)
        {
            _nativeWifiService          = nativeWifiService;
            _oidService                 = oidService;
            _wmiWifiManagementService = managementService;
            _registryService            = registryService;
            _securityManagementService  = securityManagementService;
        }

        #region Implementation of IWindowsWiFiDriverService

        public Guid GetCurrentDriverId()
        {
            return _nativeWifiService.GetInterfaceId();
        }

        public int GetCurrentDriverIndex()
        {
            return _wmiWifiManagementService.FindWifiDeviceIndex();
        }

        /// <summary>
        /// When throwErrorIfDisabled is false, the description comes from WMI's MSFT_NetAdapter
        /// entry, which does not depend on the native Wi-Fi interface. Otherwise the native Wi-Fi
        /// service is asked, and any exception it raises is not caught here.
        /// </summary>
        public string GetCurrentDriverDescription(bool throwErrorIfDisabled = true)
        {
            if (!throwErrorIfDisabled)
            {
                return _wmiWifiManagementService.FindWifiDeviceDescription();
            }

            return _nativeWifiService.GetInterfaceDescription();
        }

        public byte[] GetCurrentDriverMacAddress()
        {
            return _wmiWifiManagementService.FindWifiDeviceMacAddress();
        }

        public string GetCurrentDriverDeviceId()
        {
            return _wmiWifiManagementService.FindWifiDeviceId();
        }

        public string GetCurrentDriverVersion()
        {
            // Resolves the device GUID, maps it to a WMI index, and reads the "DriverVersion"
            // value stored for that index. A missing value gives null through the null-conditional
            // ToString instead of throwing.
            int    currentDriverIndex = _wmiWifiManagementService.FindWifiDeviceIndex(GetCurrentDriverIdIgnoreWiFiDriverDisabledException());
            object driverVersionObj   = _registryService.GetRegKey(currentDriverIndex,
                                                                   "DriverVersion");

            return driverVersionObj?.ToString();
        }

        public object QueryDriverRegValue(string name)
        {
            // Uses the same GUID-to-index path as GetCurrentDriverVersion, but returns the raw
            // registry value for any name without converting it.
            int    currentDriverIndex = _wmiWifiManagementService.FindWifiDeviceIndex(GetCurrentDriverIdIgnoreWiFiDriverDisabledException());
            return _registryService.GetRegKey(currentDriverIndex,
                                              name);
        }

        public string GetCurrentDriverSysFileName()
        {
            string filePath = _wmiWifiManagementService.GetWiFiDriverSysFilePath();

            // Path.GetFileName keeps only the last path segment, and a null path from WMI yields
            // null.
            return Path.GetFileName(filePath);
        }

        public string GetCurrentDriverSysFilePath()
        {
            return _wmiWifiManagementService.GetWiFiDriverSysFilePath();
        }

        public bool Enable()
        {
            // Enable and Disable act on the device GUID, which can still be found when the driver
            // is disabled. A WMI return code of 0 becomes true.
            return _wmiWifiManagementService.EnableWiFi(GetCurrentDriverIdIgnoreWiFiDriverDisabledException());
        }

        public bool Disable()
        {
            return _wmiWifiManagementService.DisableWiFi(GetCurrentDriverIdIgnoreWiFiDriverDisabledException());
        }

        public bool IpRelease()
        {
            // IP release and renew use the index from GetCurrentDriverIndex. With the Intel WMI
            // service that index is -1 when no matching adapter is found.
            return _wmiWifiManagementService.IpRelease(GetCurrentDriverIndex());
        }

        public bool IpRenew()
        {
            return _wmiWifiManagementService.IpRenew(GetCurrentDriverIndex());
        }

        /// <summary>
        ///     Unlock debug OIDs handlers.
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        public bool UnLockDebugOidsHandlers(bool force)
        {
            try
            {
                // If the handlers are already unlocked, this returns true without calling
                // UnLockOidHandlers; otherwise it returns the result of the unlock.
                return !_securityManagementService.AreOidsHandlersLocked() || _securityManagementService.UnLockOidHandlers();
            }
            catch (WiFiDriverDisabledException) when (force)
            {
                // With force set, a disabled-driver exception thrown in the try block is swallowed
                // and the unlock is tried again. Without force, the exception reaches the caller.
                return _securityManagementService.UnLockOidHandlers();
            }
        }

        /// <summary>
        ///     Sends the query OID.
        /// </summary>
        /// <typeparam name="TResponseType">The type of the response type.</typeparam>
        /// <typeparam name="TOidType">The type of the o id type.</typeparam>
        /// <param name="oidData">The o id data.</param>
        public WiFiDriverValueTypeDataResponse<TResponseType> SendQueryOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData)
                where TResponseType : struct where TOidType : class
        {
            return _oidService.SendQueryOid<TResponseType, TOidType>(oidData);
        }

        /// <summary>
        ///     Sends the query OID.
        /// </summary>
        /// <typeparam name="TResponseType">The type of the response type.</typeparam>
        /// <typeparam name="TOidType">The type of the o id type.</typeparam>
        /// <param name="oidData">The o id data.</param>
        /// <param name="responseTypeObj">The response type object.</param>
        public WiFiDriverRefTypeDataResponse<TResponseType> SendQueryOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData,
                                                                                                  TResponseType           responseTypeObj)
                where TResponseType : class where TOidType : class
        {
            // Each OID method passes its arguments unchanged to the shared OID service. The
            // reference-type overloads also take a caller-supplied responseTypeObj.
            return _oidService.SendQueryOid<TResponseType, TOidType>(oidData, responseTypeObj);
        }

        /// <summary>
        ///     Sends the set OID.
        /// </summary>
        /// <typeparam name="TResponseType">The type of the response type.</typeparam>
        /// <typeparam name="TOidType">The type of the o id type.</typeparam>
        /// <param name="oidData">The o id data.</param>
        public WiFiDriverValueTypeDataResponse<TResponseType> SendSetOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData)
                where TResponseType : struct where TOidType : class
        {
            return _oidService.SendSetOid<TResponseType, TOidType>(oidData);
        }

        public WiFiDriverRefTypeDataResponse<TResponseType> SendMethodOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData, TResponseType responseTypeObj) where TResponseType : class where TOidType : class
        {
            return _oidService.SendMethodOid<TResponseType, TOidType>(oidData, responseTypeObj);
        }

        public bool SetRegKey(string regKeyName, uint regKeyValue)
        {
            // Writes a uint value after the same GUID-to-index resolution that the registry reads
            // use.
            int    currentDriverIndex = _wmiWifiManagementService.FindWifiDeviceIndex(GetCurrentDriverIdIgnoreWiFiDriverDisabledException());
            return _registryService.SetRegKey(currentDriverIndex, regKeyName, regKeyValue);
        }

        #endregion

        #endregion Methods

        #region IDisposable Methods

        #region Implementation of IDisposable

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or resetting
        ///     unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Disposes the OID service and the security service through empty using blocks. The
            // native Wi-Fi, WMI and registry services are not disposed here.
            using (_oidService)
            {
            }

            using (_securityManagementService)
            {
            }

            using (_oidService)
            {
            }
        }

        /// <summary>
        /// Asks the native Wi-Fi service for the GUID first. If that service reports the driver
        /// disabled, the GUID is read from WMI instead. With the WMI service built by CreateNew,
        /// this gives Guid.Empty when no matching adapter exists.
        /// </summary>
        private Guid GetCurrentDriverIdIgnoreWiFiDriverDisabledException()
        {
            try
            {
                return _nativeWifiService.GetInterfaceId();
            }
            catch (WiFiDriverDisabledException)
            {
                return _wmiWifiManagementService.FindWifiDeviceGuid();
            }
        }

        #endregion

        #endregion
    }
}
