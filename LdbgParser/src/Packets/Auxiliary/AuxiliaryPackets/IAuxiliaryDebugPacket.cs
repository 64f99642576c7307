namespace LdbgParser.Packets.Auxiliary.AuxiliaryPackets
{
    /// <summary>
    /// Debug-packet decoded from the Auxiliary core trace.
    /// </summary>
    public interface IAuxiliaryDebugPacket : IDebugPacket
    {
    }
}
