using System;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Packet
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal readonly struct DebugPacketsList
    {
        internal readonly ulong Count;

        /// <summary>
        /// Points to Count consecutive DebugPacketListStruct entries, one per output name.
        /// </summary>
        internal readonly IntPtr DebugPacketList;
    }
}
