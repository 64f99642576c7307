/*
 * Produces the sequence of Wi-Fi packets from an input file reader, a Wi-Fi parser and a context
 * configuration.
 */
using System.Collections.Generic;
using LdbgParser.Packets;
using LdbgParser.FileAccess;
using LdbgParser.Packets.Wifi.WifiPackets;
using LdbgParser.Parsers;

namespace LdbgParser.Packets.Wifi.ListGenerator
{
    internal interface IWifiDebugPacketListGenerator
    {
        IEnumerable<IWifiDebugPacket> GenerateDebugPacketsList(LdbgParserFileReader reader, WifiParser parser, ContextConfiguration config);
    }
}
