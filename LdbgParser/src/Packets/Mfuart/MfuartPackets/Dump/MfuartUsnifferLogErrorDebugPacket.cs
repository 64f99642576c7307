/*
 * Adds DataMap, a name-to-value lookup built from the fields the base uSniffer constructor already
 * parsed. A duplicate field name makes ToDictionary throw, and the factory then returns an error
 * packet.
 */
using System.Linq;
using System.Collections.Generic;

namespace LdbgParser.Packets.Mfuart.MfuartPackets.Dump
{
    internal class MfuartUsnifferLogErrorDebugPacket : MfuartUsnifferDebugPacket,
        ILogErrorDumpDebugPacket
    {
        internal MfuartUsnifferLogErrorDebugPacket(
            DebugPacketInfo debugPacketInfo)
            : base(debugPacketInfo)
        {
            DataMap = Fields.ToDictionary(f => f.Name, f => f.Value);
        }

        public Dictionary<string, string> DataMap { get; }
    }
}
