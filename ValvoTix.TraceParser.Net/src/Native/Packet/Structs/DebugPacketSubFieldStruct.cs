/*
 * Mirrors a native sub-field with 8-byte packing, so on 64-bit the uint Value is followed by four
 * bytes of padding before the DisplayValue pointer.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Packet.Structs
{
    [ExcludeFromCodeCoverage]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal readonly struct DebugPacketSubFieldStruct
    {
        internal readonly string Name;

        internal readonly uint Value;

        internal readonly string DisplayValue;

        internal readonly int DisplayMethod;
    }
}
