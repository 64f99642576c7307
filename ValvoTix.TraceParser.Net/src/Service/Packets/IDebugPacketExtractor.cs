using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ValvoTix.TraceParser.Net.Api.Packet.DebugPackets;
using ValvoTix.TraceParser.Net.Api.Packet.TextPacket;

namespace ValvoTix.TraceParser.Net.Imp.Service.Packets
{
    internal interface IDebugPacketExtractor
    {
        /// <summary>
        /// gets the text strings that represent the parsed trace packets
        /// </summary>
        IEnumerable<TextPacketData> GetTextPacketData(ref IntPtr packetList);

        /// <summary>
        /// gets the complex object representation of the packets
        /// </summary>
        IEnumerable<IDebugPackets> GetPacketData(ref IntPtr packetList);
    }
}
