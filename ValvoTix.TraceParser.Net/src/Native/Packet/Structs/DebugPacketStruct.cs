/*
 * Mirrors one native packet with 1-byte packing; the header struct is embedded inline rather than
 * by pointer, so any change to its layout shifts FieldCount and every later field.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Packet.Structs
{
    [ExcludeFromCodeCoverage]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal readonly struct DebugPacketStruct
    {
        internal readonly string Name;

        internal readonly string SourceName;

        internal readonly DebugPacketHeaderStruct Header;

        internal readonly ulong FieldCount;

        internal readonly IntPtr Fields;

        [MarshalAs(UnmanagedType.Bool)]
        internal readonly bool IsValid;
    }
}
