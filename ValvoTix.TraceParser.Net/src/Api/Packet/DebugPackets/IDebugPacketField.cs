using System.Collections.Generic;

namespace ValvoTix.TraceParser.Net.Api.Packet.DebugPackets
{
    /// <summary>
    /// A named packet field holding a uint Value and subfields.
    /// </summary>
    public interface IDebugPacketField
    {
        uint Value { get; }
        bool IsValid { get; }
        IEnumerable<IDebugPacketSubField> SubFields { get; }
        string Name { get; }
    }
}
