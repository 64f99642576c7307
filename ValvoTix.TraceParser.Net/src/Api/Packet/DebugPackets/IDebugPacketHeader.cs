using ValvoTix.TraceParser.Net.Imp.Native.Packet.Enums;

namespace ValvoTix.TraceParser.Net.Api.Packet.DebugPackets
{
    /// <summary>
    /// Identifiers, optional timestamp and raw mode from a packet header.
    /// </summary>
    public interface IDebugPacketHeader
    {
        uint SignatureId { get; }
        uint InitiatorId { get; }
        uint EventId { get; }
        bool HasTimestamp { get; }
        uint Timestamp { get; }
        RawModeTypesEnum RawMode { get; }
    }
}
