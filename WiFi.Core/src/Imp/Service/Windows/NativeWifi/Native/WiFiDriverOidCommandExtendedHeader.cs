namespace WiFi.Core.Imp.Service.Windows.NativeWifi.Native
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Wifi Driver Command Extended Header
    /// Special for NDIS or Driver Commands
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct WiFiDriverOidCommandExtendedHeader
    {
        /// <summary>
        /// 4 bytes
        /// Allows input buffer to be reused after each request
        /// Important to compute the Driver MAX Buffer Size
        /// </summary>
        internal UInt32 Length;

        /// <summary>
        /// 2 bytes 
        /// Host Command Identifier
        /// Value could be 2=Write or 1=Read
        /// Please see <see cref="WiFiDriverOidMethod"/> for more information
        /// </summary>
        internal UInt16 CommandId;

        /// <summary>
        /// 2 bytes 
        /// Host Command Flags
        /// Value could be 0xFFFF or other flags to allow response or check the response.
        /// </summary>
        internal UInt16 Flags;

        /// <summary>
        /// 4 bytes
        /// Return Error Code
        /// allows user to check valid o invalid commands
        /// </summary>
        internal UInt32 ulReturnCode;
    }
}
