/*
 * Mirrors a native packet field laid out sequentially with 8-byte packing, so pointer-sized
 * members stay aligned.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Packet.Structs
{
    [ExcludeFromCodeCoverage]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct DebugPacketFieldStruct
    {
        internal string Name;

        internal uint Value;

        internal readonly ulong SubFieldCount;

        internal IntPtr SubFields;

        /// <summary>
        /// Marshalled as a 4-byte Win32 BOOL, not a one-byte bool.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        internal bool IsValid;
    }
}
