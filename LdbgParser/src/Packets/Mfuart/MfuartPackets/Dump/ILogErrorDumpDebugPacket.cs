/*
 * Exposes a dump packet's contents as a nullable string-to-string map.
 */
using System.Collections.Generic;

namespace LdbgParser.Packets.Mfuart.MfuartPackets.Dump
{
    public interface ILogErrorDumpDebugPacket
    {
        public Dictionary<string, string>? DataMap { get; }
    }
}
