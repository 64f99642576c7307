/*
 * Mirrors a native block of packet text with 1-byte packing: a 64-bit count, a raw pointer and a
 * UTF-16 file name pointer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Packet.Structs.Text
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    [ExcludeFromCodeCoverage]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal struct DebugPacketsText
    {
        internal ulong PacketStringsCount;

        internal IntPtr PacketStrings;

        internal string FileName;
    }
}
