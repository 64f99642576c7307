/*
 * Marks an MFUART packet as an invalid sample; the factory returns it when building the real
 * packet type throws.
 */
namespace LdbgParser.Packets.Mfuart.MfuartPackets
{
    internal class MfuartErrorDebugPacket : DebugPacket, IErrorDebugPacket, IMfuartDebugPacket
    {
        public MfuartErrorDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            ValidSample = false;
        }
    }
}
