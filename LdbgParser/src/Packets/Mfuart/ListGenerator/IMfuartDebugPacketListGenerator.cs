/*
 * Produces the sequence of MFUART packets from an input file reader, an MFUART parser and a
 * context configuration.
 */
using System.Collections.Generic;
using LdbgParser.FileAccess;
using LdbgParser.Packets.Mfuart.MfuartPackets;
using LdbgParser.Parsers;

namespace LdbgParser.Packets.Mfuart.ListGenerator
{
    internal interface IMfuartDebugPacketListGenerator
    {
        IEnumerable<IMfuartDebugPacket> GenerateDebugPacketsList(LdbgParserFileReader reader, MfuartParser parser, ContextConfiguration config);
    }
}
