/*
 * CRF source values, matched against a one-bit address field or a signature offset.
 */
namespace LdbgParser.Packets.Auxiliary.AuxiliaryPackets.Defs
{
    internal enum AuxCrfSource : uint
    {
        CrfMaster = 0,
        CrfSlave = 1
    }
}
