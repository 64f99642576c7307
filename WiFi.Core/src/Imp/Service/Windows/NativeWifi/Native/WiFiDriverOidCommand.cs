namespace WiFi.Core.Imp.Service.Windows.NativeWifi.Native
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Wifi Driver command combined structure
    /// </summary>
    internal struct WiFiDriverOidCommand
    {
        /// <summary>
        /// Recommended by WIFI manufacturers
        /// </summary>
        internal WiFiDriverOidCommandHeader CommandHeader;

        /// <summary>
        /// NDIS/Driver Extended Header which is part of the data to send.
        /// </summary>
        internal WiFiDriverOidCommandExtendedHeader? CommandExtendedHeader;

        /// <summary>
        /// Oid Data
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NativeWiFiApi.MaxBufferSize)]
        internal byte[] OidData;
    }
}
