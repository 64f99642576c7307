using System.Collections.Generic;

namespace ValvoTix.TraceParser.Net.Api.Packet.DebugPackets
{
    /// <summary>
    /// The packets the parser found for one output (file) name.
    /// </summary>
    public interface IDebugPackets
    {
        string Name { get; }
        IEnumerable<IDebugPacket> Packets { get; }
    }
}
