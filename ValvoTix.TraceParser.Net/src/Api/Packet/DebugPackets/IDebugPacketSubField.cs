namespace ValvoTix.TraceParser.Net.Api.Packet.DebugPackets
{
    /// <summary>
    /// A named part of a field, with raw and display values.
    /// </summary>
    public interface IDebugPacketSubField
    {
        string Name { get; }
        uint Value { get; }
        string DisplayValue { get; }
        int DisplayMethod { get; }
    }
}
