namespace WiFi.Core.Imp.Service.Windows.Oids
{
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using WiFi.Core.Api.Serialization.Imp;
    using WiFi.Core.Api.Service.Windows.Data;
    using WiFi.Core.Api.Service.Windows.Data.Extensions;
    using WiFi.Core.Imp.Service.Windows.NativeWifi;
    using WiFi.Core.Imp.Service.Windows.NativeWifi.Native;

    /// <summary>
    /// Serializes the OID object into a driver command, sends it through the native WiFi service
    /// and fills the response from the reply data.
    /// </summary>
    internal sealed class OidService : IOidService
    {
        private readonly INativeWifiService m_NativeWifiService;

        internal OidService() : this(NativeWifiService.Current)
        {
        }

        internal OidService(INativeWifiService nativeWifiService)
        {
            m_NativeWifiService = nativeWifiService;
        }

        public WiFiDriverValueTypeDataResponse<TResponseType> SendQueryOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData)
            where TResponseType : struct where TOidType : class
        {
            return ToValueResponse<TResponseType>(Send(oidData, WiFiDriverOidMethod.Query));
        }

        public WiFiDriverRefTypeDataResponse<TResponseType> SendQueryOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData, TResponseType responseTypeObj)
            where TResponseType : class where TOidType : class
        {
            return ToRefResponse(Send(oidData, WiFiDriverOidMethod.Query), responseTypeObj);
        }

        public WiFiDriverValueTypeDataResponse<TResponseType> SendSetOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData)
            where TResponseType : struct where TOidType : class
        {
            return ToValueResponse<TResponseType>(Send(oidData, WiFiDriverOidMethod.Set));
        }

        public WiFiDriverValueTypeDataResponse<TResponseType> SendMethodOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData)
            where TResponseType : struct where TOidType : class
        {
            return ToValueResponse<TResponseType>(Send(oidData, WiFiDriverOidMethod.Method));
        }

        public WiFiDriverRefTypeDataResponse<TResponseType> SendMethodOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData, TResponseType responseTypeObj)
            where TResponseType : class where TOidType : class
        {
            return ToRefResponse(Send(oidData, WiFiDriverOidMethod.Method), responseTypeObj);
        }

        /// <summary>
        /// The native service is shared by the whole process, so there is nothing to release here.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Private OIDs carry the extended header after the command header; wrapped OIDs carry the
        /// command header only.
        /// </summary>
        private WiFiDriverArrayValueTypeDataResponse<byte> Send<TOidType>(WiFiDriverOid<TOidType> oidData, WiFiDriverOidMethod method)
            where TOidType : class
        {
            var payload = (oidData.OidData == null ? null : new PropertySerializer<TOidType>().SerializeObjectToByteArray(oidData.OidData))
                          ?? new byte[0];
            var command = new WiFiDriverOidCommand
            {
                CommandHeader = new WiFiDriverOidCommandHeader
                {
                    OidId = oidData.OidId,
                    CommandId = (ushort)method
                },
                CommandExtendedHeader = oidData.IsWrappedOid()
                    ? (WiFiDriverOidCommandExtendedHeader?)null
                    : new WiFiDriverOidCommandExtendedHeader
                    {
                        Length = (uint)(Marshal.SizeOf<WiFiDriverOidCommandExtendedHeader>() + payload.Length),
                        CommandId = (ushort)method
                    },
                OidData = payload
            };
            return m_NativeWifiService.SendOid(ref command);
        }

        /// <summary>
        /// The value is read from the start of the reply; a reply too short for it gives the
        /// default value.
        /// </summary>
        private static WiFiDriverValueTypeDataResponse<TResponseType> ToValueResponse<TResponseType>(WiFiDriverArrayValueTypeDataResponse<byte> response)
            where TResponseType : struct
        {
            var data = response.OidResponseData?.ToArray() ?? new byte[0];
            return new WiFiDriverValueTypeDataResponse<TResponseType>
            {
                OidResponseHeader = response.OidResponseHeader,
                OidResponseData = response.OidResponseHeader.Result && data.Length >= Unsafe.SizeOf<TResponseType>()
                    ? MemoryMarshal.Read<TResponseType>(data)
                    : default
            };
        }

        /// <summary>
        /// The reply fills responseTypeObj in place; on failure the response carries no object.
        /// </summary>
        private static WiFiDriverRefTypeDataResponse<TResponseType> ToRefResponse<TResponseType>(WiFiDriverArrayValueTypeDataResponse<byte> response, TResponseType responseTypeObj)
            where TResponseType : class
        {
            var data = response.OidResponseData?.ToArray() ?? new byte[0];
            if (response.OidResponseHeader.Result && data.Length > 0)
            {
                new PropertySerializer<TResponseType>().DeserializeObjectFromByteArray(responseTypeObj, data);
            }

            return new WiFiDriverRefTypeDataResponse<TResponseType>
            {
                OidResponseHeader = response.OidResponseHeader,
                OidResponseData = response.OidResponseHeader.Result ? responseTypeObj : null
            };
        }
    }
}
