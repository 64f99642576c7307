namespace WiFi.Core.Imp.Service.Windows.NativeWifi.Native
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Wifi driver command header
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct WiFiDriverOidCommandHeader
    {
        /// <summary>
        /// OID Info
        /// </summary>
        internal UInt32 OidId;

        /// <summary>
        /// Command Identifier
        /// </summary>
        internal UInt16 CommandId;

        /// <summary>
        /// Reserved to cover alignment
        /// </summary>
        internal UInt16 Reserved;
    }
}
