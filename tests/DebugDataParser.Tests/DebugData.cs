using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static EtwCore.Tests.EventFiles;

namespace DebugDataParser.Tests
{
    /// <summary>
    /// Writes the debug-data files the tests parse: a WiFi firmware dump (software info and one
    /// memory region), an .etl event file as the TraceEvent stand-in replays it, an event-viewer
    /// record file as the EventLogReader stand-in replays it, a top trace for the ParserService
    /// stand-in, and the DevTrace files.
    /// </summary>
    internal static class DebugData
    {
        internal const string BuildTag = "a1b2c3";
        internal const string DumpName = "fw_2024-01-02_03-04-05-006.dump";
        internal const string DumpOutputFolder = "2024-01-02_03-04-05-006";
        internal const string EtlOutputFolder = "trace_77_06-05-2024_07-08-09-000";
        internal const string DevTrace = "0x81 EVT_TEST systime value\n";

        /// <summary>
        /// Device 0x35 step 2 with PHY jacket, radio 0x105 step 3, the build tag: named
        /// HwC-Jacket-B0-RfA-D0 by the NIC table. The same as the wlanapi device below.
        /// </summary>
        internal const string HwToken = "HwC-Jacket-B0-RfA-D0";

        internal const string WlanDevice =
            "interface 5f1c2a9e-0b7d-4c3e-9a21-6d4e8f0b1c2d 4 Intel(R) Wi-Fi 6E AX211 160MHz\n" +
            "oid FF40003D 0d0ce807010000005103000002531000000000000000000000000000000000000100000000000000613162326333\n";

        private static byte[] Region(int type, byte[] data) => Bytes(type, data.Length, data);

        /// <summary>
        /// A WiFi dump: its software info (the hardware above) and a device memory region "mem".
        /// </summary>
        internal static void WriteDump(string path)
        {
            var swInfo = Bytes(1, 0, 5, 0, 1, 2, 2, 0x35 | (1 << 30), 0, 0, 3, 0x105, 1, 2, 3, 4, 0, 0L, BuildTag.Length, Encoding.ASCII.GetBytes(BuildTag), 0);
            var memory = Bytes(1, 7, 1, 4, Encoding.ASCII.GetBytes("mem\0"), 8, 0x1000, 0, 0x11, 0x22);
            var regions = Bytes(Region(int.MinValue, swInfo), Region(9, memory));
            File.WriteAllBytes(path, Bytes(0x57594F59, 8 + regions.Length, regions));
        }

        /// <summary>
        /// One firmware record (reason 77) of the WiFi firmware provider: a TLV and the software info.
        /// </summary>
        internal static void WriteEtl(string path)
        {
            var header = Bytes(0, 0, 77, 0, (short)1, (short)0);
            var software = Bytes(header, (byte)2, (byte)1, (short)2024, "tag", (byte)1, (byte)2, (byte)3, (short)0x10, (byte)4, (byte)5, (byte)6, (short)0x20, 1, 2, 3, 4, 1, 0);
            File.WriteAllLines(path, new[]
            {
                EtlLine(20, Bytes(1u, 4u, 0xAABBCCDDu)),
                EtlLine(25, software)
            });
        }

        private static string EtlLine(int id, byte[] data) =>
            "{\"ProviderGuid\":\"1f243412-d185-4c47-8b2e-805f9b0833f3\",\"ID\":" + id + ",\"Version\":6," +
            "\"TimeStamp\":\"2024-05-06T07:08:09\",\"Payloads\":{},\"Data\":\"" + Convert.ToHexString(data) + "\"}";

        /// <summary>
        /// Records of the WiFi driver: a 5001 (value 0x44332211), a packed 5002 assert report and one
        /// of another provider, which is left out.
        /// </summary>
        internal static void WriteEventViewerLog(string path)
        {
            File.WriteAllLines(path, new[]
            {
                EventLine("NETwNB64", 5001, Bytes(new byte[40], 0x44332211)),
                EventLine("NETwNB64", 5002, Bytes(new byte[40], Enumerable.Range(1, 30).ToArray().SelectMany(BitConverter.GetBytes).ToArray())),
                EventLine("Other", 5001, Bytes(new byte[40], 1))
            });
        }

        private static string EventLine(string provider, int id, byte[] data) =>
            "{\"ProviderName\":\"" + provider + "\",\"Id\":" + id + ",\"TimeCreated\":\"2024-01-02T03:04:05\",\"Data\":\"" + Convert.ToHexString(data) + "\"}";

        /// <summary>
        /// One top packet (EVT_TEST, initiator 4) whose header asks for two fields.
        /// </summary>
        internal static void WriteTopTrace(string path) => File.WriteAllBytes(path, Bytes(0xEEA48102u, 7u));

        /// <summary>
        /// Writes each named file into the folder as its extension says; any other file holds plain text.
        /// </summary>
        internal static void WriteFiles(string folder, string[] files)
        {
            foreach (var file in files)
            {
                var path = Path.Combine(folder, file);
                switch (Path.GetExtension(file))
                {
                    case ".dump": WriteDump(path); break;
                    case ".etl": WriteEtl(path); break;
                    case ".evtx": WriteEventViewerLog(path); break;
                    case ".bin": WriteTopTrace(path); break;
                    default: File.WriteAllText(path, "text"); break;
                }
            }
        }
    }
}
