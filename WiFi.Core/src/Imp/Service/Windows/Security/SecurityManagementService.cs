namespace WiFi.Core.Imp.Service.Windows.Security
{
    using System;
    using WiFi.Core.Api.Service.Register;
    using WiFi.Core.Imp.Service.Windows.Management;
    using WiFi.Core.Imp.Service.Windows.Registry;
    using WiFi.Core.Imp.Service.Windows.Registry.Data;

    /// <summary>
    /// Tells whether the driver refuses its debug OIDs, and enables them through the adapter's
    /// registry key followed by an adapter restart.
    /// </summary>
    internal sealed class SecurityManagementService : ISecurityManagementService
    {
        /// <summary>
        /// First CSR register; reading it is harmless and needs the debug OID handlers.
        /// </summary>
        private const uint ProbeCsrRegisterAddress = 0x0;

        private readonly IWifiRegistryService m_RegistryService;
        private readonly ICsrRegisterService m_CsrRegisterService;
        private readonly IWmiWifiManagementService m_WmiWifiManagementService;

        internal SecurityManagementService(IWifiRegistryService registryService,
                                           ICsrRegisterService csrRegisterService,
                                           IWmiWifiManagementService wmiWifiManagementService)
        {
            m_RegistryService = registryService;
            m_CsrRegisterService = csrRegisterService;
            m_WmiWifiManagementService = wmiWifiManagementService;
        }

        /// <summary>
        /// A refused direct register read means the handlers are locked. Throws
        /// WiFiDriverDisabledException while the adapter is off.
        /// </summary>
        public bool AreOidsHandlersLocked()
        {
            return !m_CsrRegisterService.ReadCsrRegister(ProbeCsrRegisterAddress).OidResponseHeader.Result;
        }

        /// <summary>
        /// Uses WMI for the adapter, so it also works while the adapter is disabled; the restart
        /// makes the driver read the new value.
        /// </summary>
        public bool UnLockOidHandlers()
        {
            Guid wifiGuid = m_WmiWifiManagementService.FindWifiDeviceGuid();
            int wifiDeviceIndex = m_WmiWifiManagementService.FindWifiDeviceIndex(wifiGuid);

            return m_RegistryService.SetRegKey(wifiDeviceIndex, WifiRegistryDefs.DebugOidHandlersValueName, 1u)
                   && m_WmiWifiManagementService.DisableWiFi(wifiGuid)
                   && m_WmiWifiManagementService.EnableWiFi(wifiGuid);
        }

        public void Dispose()
        {
            m_CsrRegisterService.Dispose();
        }
    }
}
