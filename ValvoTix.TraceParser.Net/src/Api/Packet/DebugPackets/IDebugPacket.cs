using System.Collections.Generic;

namespace ValvoTix.TraceParser.Net.Api.Packet.DebugPackets
{
    /// <summary>
    /// One parsed trace packet, with its header and named fields.
    /// </summary>
    public interface IDebugPacket
    {
        bool IsValid { get; }
        string Name { get; }
        string SourceName { get; }
        IDebugPacketHeader Header { get; }
        IEnumerable<IDebugPacketField> Fields { get; }
    }
}
