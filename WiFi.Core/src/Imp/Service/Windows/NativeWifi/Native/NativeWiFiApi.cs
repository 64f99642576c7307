namespace WiFi.Core.Imp.Service.Windows.NativeWifi.Native
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Native Wifi Api private Class
    /// <remarks>
    /// Implemented for WIN32 platform x86 and x64
    /// </remarks>
    /// </summary>
    internal static class NativeWiFiApi
    {
        /// <summary>
        /// This is the buffer's size*sizeof(byte) up to a maximum of 64 Kbytes.       
        /// </summary>
        internal const int MaxBufferSize = 64000;

        /// <summary>
        /// This is the API version to use.
        /// <remarks>
        /// Ihv C API communication works on version two from Longhorn
        /// </remarks>
        /// </summary>
        internal const uint NativeWifiClientVersionLonghorn = 2;

        /// <summary>
        /// Opens a client handle, and every successful open needs a matching WlanCloseHandle. The
        /// int result is a Win32 error code, with zero meaning success.
        /// </summary>
        [DllImport("wlanapi.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int WlanOpenHandle(
            [In] uint clientVersion,
            [In, Out] IntPtr pReserved,
            out uint negotiatedVersion,
            out IntPtr clientHandle);

        [DllImport("wlanapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WlanCloseHandle(
           [In] IntPtr clientHandle,
           [In, Out] IntPtr pReserved);

        /// <summary>
        /// The list returned through ppInterfaceList is allocated by wlanapi and must be released
        /// with WlanFreeMemory, not with Marshal.
        /// </summary>
        [DllImport("wlanapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WlanEnumInterfaces(
            [In] IntPtr clientHandle,
            [In, Out] IntPtr pReserved,
            out IntPtr ppInterfaceList);

        /// <summary>
        /// Sends a raw buffer to the adapter's IHV service or driver. Both sizes are in bytes, and
        /// each buffer must be at least as long as its stated size. The byte count comes back as a
        /// pointer-sized value.
        /// </summary>
        [DllImport("wlanapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WlanIhvControl(
            [In] IntPtr clientHandle,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
            [In] NativeWifiIhvControlType ihvType,
            [In] uint inBufferSize,
            [In, Out] IntPtr inBuffer,
            [In] uint outBufferSize,
            [In, Out] IntPtr outBuffer,
            out IntPtr dwBytesReturned);

        /// <summary>
        /// Only frees memory that wlanapi returned; memory allocated by the caller is freed the way
        /// it was allocated.
        /// </summary>
        [DllImport("wlanapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void WlanFreeMemory(IntPtr pMemory);
    }
}
