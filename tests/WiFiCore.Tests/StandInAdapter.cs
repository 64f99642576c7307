using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

// Every test talks to the one stand-in adapter (stubs/WlanApi, on LD_LIBRARY_PATH), whose host
// command slot and memory are shared, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WiFiCore.Tests
{
    /// <summary>
    /// Writes the device-description file of the wlanapi stand-in and points the native library
    /// at it through WLANAPI_DEVICE_FILE.
    /// </summary>
    internal static class StandInAdapter
    {
        internal const string IntelGuid = "5f1c2a9e-0b7d-4c3e-9a21-6d4e8f0b1c2d";

        internal const string Device = @"
interface 11111111-2222-3333-4444-555555555555 1 Other Ethernet Adapter
interface " + IntelGuid + @" 4 Intel(R) Wi-Fi 6E AX211 160MHz
# device info: 13.12.2024, HwRevReg 0x351, HwRevRadio 0x105302, PHY jacket, build tag a1b2c3
oid FF40003D 0d0ce807010000005103000002531000000000000000000000000000000000000100000000000000613162326333
# BIOS table WRDS and DSM function 3
oid FF400227@8=57524453 000000000c00000057524453020000000100000007000000
oid FF400229@14=03000000 000000000000000000000000000000000000000003000000000000002a0000000500000000000000
oid FF400230 -
hcmd 12 34 efbeadde
hcmd f 1 0200000000000000
hcmd-pending 2
mem csr 10 78563412
mem indirect 2000 0102030405060708
mem lmac1 400 000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f202122232425262728292a2b2c2d2e2f303132333435363738393a3b3c3d3e3f404142434445464748494a4b4c4d4e4f505152535455565758595a5b5c5d5e5f60616263
";

        [DllImport("libc", CharSet = CharSet.Ansi)]
        private static extern int setenv(string name, string value, int overwrite);

        private static readonly string DevicePath = Path.Combine(Path.GetTempPath(), $"wlanapi-device-{Environment.ProcessId}.txt");

        static StandInAdapter()
        {
            File.WriteAllText(DevicePath, Device);
        }

        /// <summary>
        /// Uses the common device file.
        /// </summary>
        internal static void Use() => UseFile(DevicePath);

        /// <summary>
        /// Runs action against a device described by text, then goes back to the common file.
        /// </summary>
        internal static void With(string device, Action action)
        {
            var path = Path.Combine(Path.GetTempPath(), $"wlanapi-other-{Environment.ProcessId}.txt");
            File.WriteAllText(path, device);
            try
            {
                UseFile(path);
                action();
            }
            finally
            {
                Use();
                File.Delete(path);
            }
        }

        private static void UseFile(string path) => setenv("WLANAPI_DEVICE_FILE", path, 1);
    }
}
