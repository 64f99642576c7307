namespace LdbgParser.Packets
{
    /// <summary>
    /// Marks a debug-packet holding unrecognized data (built when decoding a packet fails).
    /// </summary>
    public interface IErrorDebugPacket
    {
    }
}
