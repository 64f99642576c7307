/*
 * Describes a native packet list with 1-byte packing: a 64-bit count, a raw pointer and a UTF-16
 * file name string pointer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Packet.Structs
{
    [ExcludeFromCodeCoverage]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal readonly struct DebugPacketListStruct
    {
        internal readonly ulong PacketCount;

        internal readonly IntPtr Packets;

        internal readonly string FileName;
    }
}
