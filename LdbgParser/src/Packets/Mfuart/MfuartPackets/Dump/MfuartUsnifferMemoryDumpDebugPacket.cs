/*
 * Reads a uSniffer memory dump as a start address in the first data dword followed by the dumped
 * words.
 */
using System.Collections.Generic;
using System.Linq;

namespace LdbgParser.Packets.Mfuart.MfuartPackets.Dump
{
    internal class MfuartUsnifferMemoryDumpDebugPacket : MfuartUsnifferDebugPacket,
        IMemoryDumpDebugPacket
    {
        public uint Address { get; private set; }
        public IEnumerable<uint> MemoryData { get; private set; }

        internal MfuartUsnifferMemoryDumpDebugPacket(
            DebugPacketInfo debugPacketInfo)
            : base(debugPacketInfo)
        {
            //dump should have length at minimum 1
            if (DataArray.Length < 1) return;
            Address = DataArray[0];
            // Skip is deferred, so MemoryData reads DataArray only when enumerated. An empty array
            // leaves Address at 0 and MemoryData null.
            MemoryData = DataArray.Skip(1);
        }
    }
}
