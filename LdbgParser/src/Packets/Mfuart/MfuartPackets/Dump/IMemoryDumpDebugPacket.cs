/*
 * Pairs a memory dump address with its data as 32-bit words.
 */
using System.Collections;
using System.Collections.Generic;

namespace LdbgParser.Packets.Mfuart.MfuartPackets.Dump
{
    public interface IMemoryDumpDebugPacket
    {
        uint Address { get; }

        IEnumerable<uint> MemoryData { get; }
    }
}
