using System;
using System.Runtime.InteropServices;

namespace Intel.Bluetooth
{
    /// <summary>
    /// Configuration manager (cfgmgr32) device-interface notifications and the SetupDi calls that
    /// Utils uses to find and restart the Bluetooth device.
    /// </summary>
    public static class SetupApi
    {
        /// <summary>
        /// Handle of a registered notification (HCMNOTIFICATION).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HCMNOTIFICATION
        {
            public IntPtr Handle;
        }

        public enum CM_NOTIFY_ACTION
        {
            CM_NOTIFY_ACTION_DEVICEINTERFACEARRIVAL = 0,
            CM_NOTIFY_ACTION_DEVICEINTERFACEREMOVAL = 1,
        }

        public enum CM_NOTIFY_FILTER_TYPE
        {
            CM_NOTIFY_FILTER_TYPE_DEVICEINTERFACE = 0,
        }

        /// <summary>
        /// The union of CM_NOTIFY_FILTER; its largest member is the 200-character instance id.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 400)]
        public struct CM_NOTIFY_FILTER_UNION
        {
            /// <summary>
            /// Only the class GUID is declared. The explicit 400-byte size covers 200 UTF-16
            /// characters of 2 bytes each, so Marshal.SizeOf matches the native union.
            /// </summary>
            [FieldOffset(0)] public Guid ClassGuid;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CM_NOTIFY_FILTER
        {
            /// <summary>
            /// Must hold the size of the whole struct, Marshal.SizeOf of CM_NOTIFY_FILTER, which
            /// includes the 400-byte union.
            /// </summary>
            public uint cbSize;
            public uint Flags;
            public CM_NOTIFY_FILTER_TYPE FilterType;
            public uint Reserved;
            public CM_NOTIFY_FILTER_UNION vals;
        }

        /// <summary>
        /// The delegate passed at registration must stay referenced while the notification is
        /// registered. Otherwise the garbage collector can free it while native code still calls
        /// it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate uint NotifyCallback(HCMNOTIFICATION notify, IntPtr context, CM_NOTIFY_ACTION action,
            IntPtr eventData, uint eventDataSize);

        /// <summary>
        /// Returns CR_SUCCESS (0) when the callback was registered.
        /// </summary>
        [DllImport("cfgmgr32.dll")]
        public static extern uint CM_Register_Notification(ref CM_NOTIFY_FILTER filter, IntPtr context,
            NotifyCallback callback, out HCMNOTIFICATION notifyContext);

        internal const uint DIGCF_PRESENT = 0x2;
        internal const uint DIGCF_DEVICEINTERFACE = 0x10;
        internal const uint DIF_PROPERTYCHANGE = 0x12;
        internal const uint DICS_PROPCHANGE = 3;
        internal const uint DICS_FLAG_CONFIGSPECIFIC = 2;
        /// <summary>
        /// SetupDiGetClassDevs reports failure with -1 as a pointer, not with IntPtr.Zero.
        /// </summary>
        internal static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [StructLayout(LayoutKind.Sequential)]
        internal struct SP_DEVICE_INTERFACE_DATA
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf of this struct before use. Because of the IntPtr, that
            /// is 28 bytes in a 32-bit process and 32 in a 64-bit one; SP_DEVINFO_DATA has the same
            /// sizes.
            /// </summary>
            public uint cbSize;
            public Guid InterfaceClassGuid;
            public uint Flags;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct SP_CLASSINSTALL_HEADER
        {
            /// <summary>
            /// Holds the header size only, 8 bytes, not the size of the whole params struct.
            /// InstallFunction is DIF_PROPERTYCHANGE for a restart.
            /// </summary>
            public uint cbSize;
            public uint InstallFunction;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct SP_PROPCHANGE_PARAMS
        {
            public SP_CLASSINSTALL_HEADER ClassInstallHeader;
            /// <summary>
            /// Takes DICS_PROPCHANGE, and Scope takes DICS_FLAG_CONFIGSPECIFIC from the constants
            /// above.
            /// </summary>
            public uint StateChange;
            public uint Scope;
            public uint HwProfile;
        }

        /// <summary>
        /// The W entry point with CharSet.Unicode passes the enumerator as UTF-16, and a null
        /// string passes a null pointer.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevsW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, uint flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern IntPtr SetupDiCreateDeviceInfoList(IntPtr classGuid, IntPtr hwndParent);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData,
            ref Guid interfaceClassGuid, uint memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        /// <summary>
        /// With a null buffer and a size of 0 the call fails but sets requiredSize. The cbSize
        /// written into the detail buffer is 8 in a 64-bit process and 6 in a 32-bit one, not the
        /// buffer length.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInterfaceDetailW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet,
            ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData,
            uint deviceInterfaceDetailDataSize, out uint requiredSize, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInstanceIdW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData,
            char[] deviceInstanceId, uint deviceInstanceIdSize, out uint requiredSize);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiOpenDeviceInfoW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiOpenDeviceInfo(IntPtr deviceInfoSet, string deviceInstanceId,
            IntPtr hwndParent, uint openFlags, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiSetClassInstallParamsW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiSetClassInstallParams(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData,
            ref SP_PROPCHANGE_PARAMS classInstallParams, uint classInstallParamsSize);

        /// <summary>
        /// The class install params must be set on the same device info data before this call, or
        /// DIF_PROPERTYCHANGE has nothing to act on.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiCallClassInstaller(uint installFunction, IntPtr deviceInfoSet,
            ref SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// Every set returned by SetupDiGetClassDevs or SetupDiCreateDeviceInfoList has to be
        /// released here.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
    }
}
