/*
 * Marks an auxiliary packet as an invalid sample; the factory returns it when building the real
 * packet type throws.
 */
using LdbgParser.Packets;

namespace LdbgParser.Packets.Auxiliary.AuxiliaryPackets
{
    internal class
        AuxiliaryErrorDebugPacket : DebugPacket, IErrorDebugPacket, IAuxiliaryDebugPacket
    {
        public AuxiliaryErrorDebugPacket(DebugPacketInfo debugPacketInfo) :
            base(debugPacketInfo)
        {
            ValidSample = false;
        }
    }
}
