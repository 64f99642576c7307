/*
 * Queries the Wi-Fi driver for device information through an OID request and turns the reply into
 * hardware revision details and the firmware build tag. Each public getter first calls
 * SendDeviceInfoOid, which caches the last reply together with the interface GUID it came from. It
 * sends the query again only when nothing is cached or the GUID reported by the native Wi-Fi
 * service has changed. A failure in either step clears the cache and throws the caught exception
 * again.
 */
using System;
using System.Text;
using WiFi.Core.Api.Service.Info;
using WiFi.Core.Api.Service.Info.Data;
using WiFi.Core.Api.Service.Windows.Data;
using WiFi.Core.Imp.Service.Info.Data;
using WiFi.Core.Imp.Service.Windows.NativeWifi;
using WiFi.Core.Imp.Service.Windows.Oids;

namespace WiFi.Core.Imp.Service.Info
{
    public class WiFiInfoService : IWiFiInfoService, IDisposable
    {
        /// <summary>
        /// Last device-info reply; null until the first successful query and again after any
        /// failure.
        /// </summary>
        private DeviceInfoData m_DeviceInfoData;

        /// <summary>
        /// Interface GUID that the cached reply was read from; Guid.Empty means nothing valid is
        /// cached.
        /// </summary>
        private Guid m_Guid;
        private readonly IOidService m_OidService;
        private readonly INativeWifiService m_NativeWifiService;

        public static IWiFiInfoService CreateNew()
        {
            // Uses a new OidService and the Current native Wi-Fi service.
            return new WiFiInfoService(new OidService(), NativeWifiService.Current);
        }

        internal WiFiInfoService(IOidService oidService, INativeWifiService nativeWifiService)
        {
            m_OidService = oidService;
            m_NativeWifiService = nativeWifiService;
            m_Guid = Guid.Empty;
        }
        
        public HwInfo GetHwInfo()
        {
            SendDeviceInfoOid();
            // Bits 4-15 of HwRevReg give the MAC type. From HwRevRadio, bits 12-23 give the PHY
            // type, bits 8-11 the PHY step and bits 0-3 the MAC step. For example, HwRevRadio
            // 0x12345 yields PHY type 0x12, PHY step 3 and MAC step 5.
            const uint macTypeMask = 0xFFF0; // bits 4-15
            const uint radioTypeMask = 0xFFF000; // bits 12-23
            const uint radioStepMask = 0xF00; // bits 8-11
            const uint radioLowMask = 0xF; // bits 0-3
            var macType = (m_DeviceInfoData.HwRevReg & macTypeMask) >> 4;
            // The jacket and CDB flags count as set only when the field is exactly 1; any other
            // value reads as false.
            var isPhyJacket = m_DeviceInfoData.PhyJacket == 1;
            var phyType = (m_DeviceInfoData.HwRevRadio & radioTypeMask) >> 12;
            var isPhyCdb = m_DeviceInfoData.PhyCdb == 1;
            var macStep = m_DeviceInfoData.HwRevRadio & radioLowMask;
            var phyStep = (m_DeviceInfoData.HwRevRadio & radioStepMask) >> 8;
			
			return new HwInfo
            {
                MacInfo = ((int)macType, (int)macStep, isPhyJacket),
                PhyInfo = ((int)phyType, (int)phyStep, isPhyCdb)
            };
        }
        
        public string GetFwBuildTag()
        {
            SendDeviceInfoOid();
            
            // Decodes with the platform default encoding. Trim('\0') strips the NUL padding, so a
            // tag shorter than 64 bytes comes back without trailing zeros.
            return Encoding.Default.GetString(m_DeviceInfoData.BuildTag).Trim('\0');
        }

        private void SendDeviceInfoOid()
        {
            // Clears both cache fields so the next call queries again, then throws the caught
            // exception.
            void HandleException(Exception exception)
            {
                m_DeviceInfoData = null;
                m_Guid = Guid.Empty;
                throw exception;
            }
                
            var interfaceId = Guid.Empty;
            // With a reply cached, the current interface GUID is fetched; if it matches the cached
            // one, nothing is sent.
            if (m_DeviceInfoData != null)
            {
                try
                {
                    interfaceId = m_NativeWifiService.GetInterfaceId();
                    if (interfaceId == m_Guid)
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    HandleException(e);
                }
            }

            try
            {
                // Reuses the GUID already fetched when the cache was stale, so it is looked up
                // once per call. It is fetched here only when nothing was cached.
                if (interfaceId == Guid.Empty)
                {
                    interfaceId = m_NativeWifiService.GetInterfaceId();
                }
                FillDeviceOidData();
                // Recorded only after FillDeviceOidData succeeds; on failure HandleException
                // clears both fields instead.
                m_Guid = interfaceId;
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void FillDeviceOidData()
        {
            const uint deviceInfoCmd = 0xFF40003D;
            // One empty DeviceInfoData serves both as the request payload and as the template
            // SendQueryOid fills with the reply.
            var nullData = new DeviceInfoData();
            var oidRequest = new WiFiDriverOid<DeviceInfoData>
            {
                OidId = deviceInfoCmd,
                OidData = nullData
            };
            var response = m_OidService.SendQueryOid<DeviceInfoData, DeviceInfoData>(oidRequest, nullData);
            // A failed query becomes an exception carrying the driver's error message, which
            // SendDeviceInfoOid turns into a cleared cache.
            if (!response.OidResponseHeader.Result)
            {
                throw new Exception(response.OidResponseHeader.ErrorMessage);
            }
            m_DeviceInfoData = response.OidResponseData;
        }
        
        public void Dispose()
        {
            // The empty using block disposes the OID service; the native Wi-Fi service is not
            // disposed here.
            using (m_OidService)
            {
            }
        }
    }
}
