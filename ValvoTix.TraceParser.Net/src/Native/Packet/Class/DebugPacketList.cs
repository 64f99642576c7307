using System.Collections.Generic;
using ValvoTix.TraceParser.Net.Api.Packet.DebugPackets;

namespace ValvoTix.TraceParser.Net.Imp.Native.Packet.Class
{
    /// <summary>
    /// Managed copy of one output name's packets. The setters are internal, so only this assembly
    /// fills it.
    /// </summary>
    class DebugPacketList : IDebugPackets
    {
        public string Name { get; internal set; }
        public IEnumerable<IDebugPacket> Packets { get; internal set; }
    }

    /// <summary>
    /// DisplayValue may be empty; the formatter then falls back to Value.
    /// </summary>
    class DebugPacketSubField : IDebugPacketSubField
    {
        public string Name { get; internal set; }
        public uint Value { get; internal set; }
        public string DisplayValue { get; internal set; }
        public int DisplayMethod { get; internal set; }
    }
}
