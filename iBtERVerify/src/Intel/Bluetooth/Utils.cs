using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using static Intel.Bluetooth.SetupApi;

namespace Intel.Bluetooth
{
    /// <summary>
    /// Log, reset-type bits and the device work behind the checks: the radio's supported reset
    /// types, the token privilege, the driver's debug interface path and the device restart.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Bit positions in the supported reset-type mask; the first two follow the OS
        /// DEVICE_RESET_TYPE values, and the reset IOCTLs take the same numbers as their input
        /// (1 for PLDR, 2 for product reset).
        /// </summary>
        public const int FunctionLevelDeviceReset = 0;
        public const int PlatformLevelDeviceReset = 1;
        public const int ProductReset = 2;

        /// <summary>
        /// Radio IOCTL (FILE_DEVICE_BLUETOOTH, function 0x452, buffered) answering the 4-byte mask of
        /// supported reset types; its neighbour 0x41114C (function 0x453) requests the reset.
        /// </summary>
        private const uint IoctlGetErrorRecoverySupportedTypes = 0x411148;

        /// <summary>
        /// The driver service whose device node carries the radio and its debug interface.
        /// </summary>
        private const string DriverServiceKey = "SYSTEM\\CurrentControlSet\\Services\\ibtusb\\Enum";

        private const string DeviceClassesKey = "SYSTEM\\CurrentControlSet\\Control\\DeviceClasses";

        /// <summary>
        /// Interface classes the OS registers on the same device node (USB device, BTHPORT, radio);
        /// the debug interface is the other one.
        /// </summary>
        private static readonly Guid[] StandardInterfaceClasses =
        {
            new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED"),
            new Guid("0850302A-B344-4fda-9BE9-90576B8D46F0"),
            new Guid("92383B0E-F90E-4AC9-8D44-8C2D0D0EBDA2")
        };

        private static readonly object LogLock = new object();

        /// <summary>
        /// The log file, beside the program.
        /// </summary>
        public static readonly string LogFilePath = Path.Combine(AppContext.BaseDirectory, "ibterverify.log");

        /// <summary>
        /// Appends a time-stamped line to the log file and, when console is set, prints the message.
        /// </summary>
        public static void Log(string message, bool console = false)
        {
            lock (LogLock)
            {
                if (console)
                {
                    Console.WriteLine(message);
                }
                File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
            }
        }

        /// <summary>
        /// Asks the first radio for its reset-type mask; 0 when there is no radio or the query fails.
        /// </summary>
        public static int GetRadioErrorRecoverySupportedTypes()
        {
            int supportedTypes = 0;
            SafeFileHandle radio;
            using (Win32.BluetoothFindFirstRadio(new Win32.BluetoothFindRadioParams(), out radio))
            {
                if (radio == null || radio.IsInvalid)
                {
                    Log("No Bluetooth radio found");
                    return 0;
                }

                IntPtr pBuffer = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(pBuffer, 0);
                uint len = 0;
                NativeOverlapped overlapped = new NativeOverlapped();
                if (Win32.DeviceIoControl(radio, IoctlGetErrorRecoverySupportedTypes, IntPtr.Zero, 0, pBuffer,
                        sizeof(int), ref len, ref overlapped) && len >= sizeof(int))
                {
                    supportedTypes = Marshal.ReadInt32(pBuffer);
                }
                else
                {
                    Log(string.Format("Querying supported reset types failed - Last error {0}", Marshal.GetLastWin32Error()));
                }
                Marshal.FreeHGlobal(pBuffer);
                radio.Dispose();
            }
            Log(string.Format("Supported reset types: 0x{0:x}", supportedTypes));
            return supportedTypes;
        }

        /// <summary>
        /// Enables the load-driver privilege on the process token, which the driver reload after a
        /// test-mode change and the reset requests rely on.
        /// </summary>
        public static bool AdjustTokenPrivileges()
        {
            const uint TokenAdjustPrivileges = 0x20;
            const uint TokenQuery = 0x8;
            if (!Win32.OpenProcessToken(Process.GetCurrentProcess().Handle, TokenAdjustPrivileges | TokenQuery, out IntPtr token))
            {
                Log(string.Format("OpenProcessToken failed - Last error {0}", Marshal.GetLastWin32Error()));
                return false;
            }
            bool adjusted = false;
            var privileges = new Win32.TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = Win32.SE_PRIVILEGE_ENABLED };
            if (Win32.LookupPrivilegeValue(null, "SeLoadDriverPrivilege", out privileges.Luid))
            {
                // AdjustTokenPrivileges succeeds even when a privilege is not held; the last error
                // tells (ERROR_NOT_ALL_ASSIGNED, 1300).
                adjusted = Win32.AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero)
                           && Marshal.GetLastWin32Error() == 0;
            }
            if (!adjusted)
            {
                Log(string.Format("Adjusting token privileges failed - Last error {0}", Marshal.GetLastWin32Error()));
            }
            Win32.CloseHandle(token);
            return adjusted;
        }

        /// <summary>
        /// Finds the path of the driver's debug device interface (present while test mode is on):
        /// the interface of the driver's device node whose class is not one the OS registers itself.
        /// </summary>
        public static bool GetDbgdeviceIfcPath(ref string deviceIfcPath)
        {
            var instanceIds = GetDriverInstanceIds();
            foreach (var interfaceClass in GetInterfaceClasses(instanceIds))
            {
                Guid classGuid = interfaceClass;
                IntPtr deviceInfoSet = SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
                if (deviceInfoSet == INVALID_HANDLE_VALUE)
                {
                    continue;
                }
                var interfaceData = new SP_DEVICE_INTERFACE_DATA { cbSize = (uint)Marshal.SizeOf<SP_DEVICE_INTERFACE_DATA>() };
                string path = null;
                for (uint index = 0; path == null && SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref classGuid, index, ref interfaceData); index++)
                {
                    var deviceInfo = new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf<SP_DEVINFO_DATA>() };
                    // The first call only asks for the size (it fails with ERROR_INSUFFICIENT_BUFFER).
                    SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, out uint size, ref deviceInfo);
                    if (size == 0)
                    {
                        continue;
                    }
                    IntPtr detail = Marshal.AllocHGlobal((int)size);
                    // SP_DEVICE_INTERFACE_DETAIL_DATA_W.cbSize: the DWORD plus one WCHAR, padded on 64-bit.
                    Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 6);
                    if (SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, detail, size, out size, ref deviceInfo)
                        && instanceIds.Contains(GetInstanceId(deviceInfoSet, ref deviceInfo), StringComparer.OrdinalIgnoreCase))
                    {
                        path = Marshal.PtrToStringUni(detail + 4);
                    }
                    Marshal.FreeHGlobal(detail);
                }
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
                if (path != null)
                {
                    Log(string.Format("Debug device interface: {0}", path));
                    deviceIfcPath = path;
                    return true;
                }
            }
            Log("Debug device interface not found", true);
            return false;
        }

        /// <summary>
        /// Restarts the driver's device node(s) the way Device Manager does (DIF_PROPERTYCHANGE with
        /// DICS_PROPCHANGE), so the driver reads its parameters again.
        /// </summary>
        public static bool RestartDevice()
        {
            bool restarted = false;
            foreach (var instanceId in GetDriverInstanceIds())
            {
                IntPtr deviceInfoSet = SetupDiCreateDeviceInfoList(IntPtr.Zero, IntPtr.Zero);
                if (deviceInfoSet == INVALID_HANDLE_VALUE)
                {
                    continue;
                }
                var deviceInfo = new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf<SP_DEVINFO_DATA>() };
                var propChange = new SP_PROPCHANGE_PARAMS
                {
                    ClassInstallHeader = new SP_CLASSINSTALL_HEADER
                    {
                        cbSize = (uint)Marshal.SizeOf<SP_CLASSINSTALL_HEADER>(), InstallFunction = DIF_PROPERTYCHANGE
                    },
                    StateChange = DICS_PROPCHANGE, Scope = DICS_FLAG_CONFIGSPECIFIC, HwProfile = 0
                };
                if (SetupDiOpenDeviceInfo(deviceInfoSet, instanceId, IntPtr.Zero, 0, ref deviceInfo)
                    && SetupDiSetClassInstallParams(deviceInfoSet, ref deviceInfo, ref propChange, (uint)Marshal.SizeOf<SP_PROPCHANGE_PARAMS>())
                    && SetupDiCallClassInstaller(DIF_PROPERTYCHANGE, deviceInfoSet, ref deviceInfo))
                {
                    restarted = true;
                }
                else
                {
                    Log(string.Format("Restarting {0} failed - Last error {1}", instanceId, Marshal.GetLastWin32Error()));
                }
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return restarted;
        }

        /// <summary>
        /// Device instance ids the driver service serves, from its Enum key ("0", "1", ...).
        /// </summary>
        private static List<string> GetDriverInstanceIds()
        {
            var instanceIds = new List<string>();
            using (var enumKey = Registry.LocalMachine.OpenSubKey(DriverServiceKey))
            {
                if (enumKey != null)
                {
                    int count = enumKey.GetValue("Count") is int n ? n : 0;
                    for (int i = 0; i < count; i++)
                    {
                        if (enumKey.GetValue(i.ToString()) is string instanceId)
                        {
                            instanceIds.Add(instanceId);
                        }
                    }
                }
            }
            return instanceIds;
        }

        /// <summary>
        /// Interface classes registered for these device instances, less the standard ones.
        /// </summary>
        private static IEnumerable<Guid> GetInterfaceClasses(List<string> instanceIds)
        {
            using (var classesKey = Registry.LocalMachine.OpenSubKey(DeviceClassesKey))
            {
                if (classesKey == null)
                {
                    yield break;
                }
                foreach (var className in classesKey.GetSubKeyNames())
                {
                    if (!Guid.TryParse(className, out Guid classGuid) || StandardInterfaceClasses.Contains(classGuid))
                    {
                        continue;
                    }
                    bool ofDriver = false;
                    using (var classKey = classesKey.OpenSubKey(className))
                    {
                        foreach (var interfaceName in classKey?.GetSubKeyNames() ?? new string[0])
                        {
                            using (var interfaceKey = classKey.OpenSubKey(interfaceName))
                            {
                                if (interfaceKey?.GetValue("DeviceInstance") is string instanceId
                                    && instanceIds.Contains(instanceId, StringComparer.OrdinalIgnoreCase))
                                {
                                    ofDriver = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (ofDriver)
                    {
                        yield return classGuid;
                    }
                }
            }
        }

        private static string GetInstanceId(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfo)
        {
            var buffer = new char[512];
            return SetupDiGetDeviceInstanceId(deviceInfoSet, ref deviceInfo, buffer, (uint)buffer.Length, out uint size)
                ? new string(buffer, 0, (int)size - 1)
                : null;
        }
    }
}
