namespace LdbgParser.Packets.Mfuart.MfuartPackets
{
    /// <summary>
    /// Debug-packet decoded from the Mfuart trace.
    /// </summary>
    public interface IMfuartDebugPacket : IDebugPacket
    {
    }
}
