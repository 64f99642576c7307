using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EtwCore.Tests
{
    /// <summary>
    /// Writes the JSON-lines event files the TraceEvent stand-in replays, and firmware event bytes.
    /// </summary>
    internal static class EventFiles
    {
        internal static string NewDirectory()
        {
            var directory = Path.Combine(Path.GetTempPath(), "EtwCore.Tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            return directory;
        }

        internal static string Line(Guid provider, int id, int version = 0, string name = null, string data = "", string payloads = "{}")
        {
            var eventName = name == null ? "" : $"\"EventName\":\"{name}\",";
            return $"{{\"ProviderGuid\":\"{provider}\",\"ID\":{id},\"Version\":{version},\"TimeStamp\":\"2024-05-06T07:08:09Z\",{eventName}\"Payloads\":{payloads},\"Data\":\"{data}\"}}";
        }

        internal static string Manifest(Guid provider, int eventId, string eventSymbol)
        {
            return $"<instrumentationManifest><instrumentation><events><provider name=\"Custom\" guid=\"{{{provider}}}\">" +
                   $"<events><event value=\"{eventId}\" symbol=\"{eventSymbol}\"/></events></provider></events></instrumentation></instrumentationManifest>";
        }

        /// <summary>
        /// Little-endian bytes of the fields: int, uint, long, short, ushort, byte, byte[] and strings
        /// (ASCII with a terminating zero).
        /// </summary>
        internal static byte[] Bytes(params object[] fields)
        {
            var bytes = new List<byte>();
            foreach (var field in fields)
            {
                switch (field)
                {
                    case int value: bytes.AddRange(BitConverter.GetBytes(value)); break;
                    case uint value: bytes.AddRange(BitConverter.GetBytes(value)); break;
                    case long value: bytes.AddRange(BitConverter.GetBytes(value)); break;
                    case short value: bytes.AddRange(BitConverter.GetBytes(value)); break;
                    case ushort value: bytes.AddRange(BitConverter.GetBytes(value)); break;
                    case byte value: bytes.Add(value); break;
                    case byte[] value: bytes.AddRange(value); break;
                    case string value: bytes.AddRange(Encoding.ASCII.GetBytes(value + "\0")); break;
                }
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// The 20-byte common header of Wi-Fi firmware events: core, source, reason, unique id, parts, part.
        /// </summary>
        internal static byte[] Header(int eventReason)
        {
            return Bytes(0, 0, eventReason, 0, (short)1, (short)0);
        }
    }
}
