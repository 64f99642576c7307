/*
 * Creates one auxiliary packet from packet info; the nullable result lets a factory produce none.
 */
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets;

namespace LdbgParser.Packets.Auxiliary.Factory
{
    internal interface IAuxiliaryDebugPacketFactory
    {
        IAuxiliaryDebugPacket? CreateDebugPacket(DebugPacketInfo debugPacketInfo);
    }
}
