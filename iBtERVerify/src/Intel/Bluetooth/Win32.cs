using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Intel.Bluetooth
{
    /// <summary>
    /// kernel32, ntdll, BluetoothApis and advapi32 calls used to open the radio or the driver's debug
    /// interface, send IOCTLs, read the OS version and adjust the process token.
    /// </summary>
    public static class Win32
    {
        [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode,
            IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, IntPtr inBuffer,
            uint inBufferSize, IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned, ref NativeOverlapped overlapped);

        /// <summary>
        /// BLUETOOTH_FIND_RADIO_PARAMS: only its size, which the call checks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class BluetoothFindRadioParams
        {
            public uint dwSize = (uint)Marshal.SizeOf<BluetoothFindRadioParams>();
        }

        /// <summary>
        /// The radio search handle; disposing it closes the search, not the radio handle.
        /// </summary>
        public sealed class BluetoothRadioFindHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            public BluetoothRadioFindHandle() : base(true)
            {
            }

            protected override bool ReleaseHandle()
            {
                return BluetoothFindRadioClose(handle);
            }
        }

        /// <summary>
        /// Opens the first local radio into radio; the returned search handle is invalid when none
        /// was found.
        /// </summary>
        [DllImport("BluetoothApis.dll", SetLastError = true)]
        public static extern BluetoothRadioFindHandle BluetoothFindFirstRadio(BluetoothFindRadioParams findParams,
            out SafeFileHandle radio);

        [DllImport("BluetoothApis.dll", SetLastError = true)]
        private static extern bool BluetoothFindRadioClose(IntPtr find);

        /// <summary>
        /// RTL_OSVERSIONINFOEXW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OSVERSIONINFOEX
        {
            public int OSVersionInfoSize;
            public int MajorVersion;
            public int MinorVersion;
            public int BuildNumber;
            public int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CSDVersion;
            public ushort ServicePackMajor;
            public ushort ServicePackMinor;
            public ushort SuiteMask;
            public byte ProductType;
            public byte Reserved;
        }

        [DllImport("ntdll.dll", EntryPoint = "RtlGetVersion")]
        private static extern int NtRtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        /// <summary>
        /// Returns true when the call failed (a nonzero NTSTATUS).
        /// </summary>
        public static bool RtlGetVersion(ref OSVERSIONINFOEX versionInfo)
        {
            return NtRtlGetVersion(ref versionInfo) != 0;
        }

        internal const uint SE_PRIVILEGE_ENABLED = 0x2;

        [StructLayout(LayoutKind.Sequential)]
        internal struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        /// <summary>
        /// TOKEN_PRIVILEGES holding a single privilege.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            public LUID Luid;
            public uint Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", EntryPoint = "LookupPrivilegeValueW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string systemName, string name, out LUID luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges,
            ref TOKEN_PRIVILEGES newState, uint bufferLength, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);
    }
}
