/*
 * Pairs a 64-bit element count with a raw pointer in 1-byte packing; staying an IntPtr, nothing
 * behind it is marshalled automatically.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Packet.Structs.Text
{
    [ExcludeFromCodeCoverage]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal struct DebugPacketsTextList
    {
        internal ulong Count;

        internal IntPtr Data;
    }
}
