/*
 * Creates one MFUART packet from packet info; the result may be null.
 */
using LdbgParser.Packets.Mfuart.MfuartPackets;

namespace LdbgParser.Packets.Mfuart.Factory
{
    internal interface IMfuartDebugPacketFactory
    {
        IMfuartDebugPacket? CreateDebugPacket(DebugPacketInfo debugPacketInfo);
    }
}
