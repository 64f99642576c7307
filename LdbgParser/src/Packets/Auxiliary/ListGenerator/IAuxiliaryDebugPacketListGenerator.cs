/*
 * Produces the sequence of auxiliary packets from an input file reader, an auxiliary parser and a
 * context configuration.
 */
using System.Collections.Generic;
using LdbgParser.FileAccess;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets;
using LdbgParser.Parsers;

namespace LdbgParser.Packets.Auxiliary.ListGenerator
{
    internal interface IAuxiliaryDebugPacketListGenerator
    {
        IEnumerable<IAuxiliaryDebugPacket> GenerateDebugPacketsList(LdbgParserFileReader reader, AuxiliaryParser parser, ContextConfiguration config);
    }
}
