/*
 * Mirrors a native packet header with 1-byte packing, so the fields sit back to back without
 * padding.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using ValvoTix.TraceParser.Net.Imp.Native.Packet.Enums;

namespace ValvoTix.TraceParser.Net.Imp.Native.Packet.Structs
{
    [ExcludeFromCodeCoverage]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct DebugPacketHeaderStruct
    {
        internal readonly uint SignatureId;

        internal readonly uint InitiatorId;

        internal readonly uint EventId;

        /// <summary>
        /// This is a 4-byte BOOL, so Timestamp starts at offset 16 and RawMode at 20.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        internal readonly bool HasTimestamp;

        internal readonly uint Timestamp;

        internal readonly RawModeTypesEnum RawMode;
    }
}
