/*
 * Bundles what a packet constructor needs: raw words, packet index, configuration, trace-arbiter
 * flag, parser and last known timestamp.
 */
using LdbgParser.Parsers;

namespace LdbgParser.Packets
{
    public class DebugPacketInfo
    {


        internal uint[] RawDebugPacket { get; set; }
        internal bool IsSupportTraceArbiter { get; set; }

        internal IParser Parser { get; set; }

        internal uint PIndex { get; set; }

        internal ContextConfiguration Config { get; set; }

        internal uint LastKnownTimestamp { get; set; }
    }
}
