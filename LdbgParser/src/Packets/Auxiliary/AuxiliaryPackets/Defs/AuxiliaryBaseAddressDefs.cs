/*
 * Masks for splitting an address sub-field. The low 17 bits are combined with the auxiliary base,
 * and bit 17, shifted down by 17, selects the CRF source.
 */
namespace LdbgParser.Packets.Auxiliary.AuxiliaryPackets.Defs
{
    internal static class AuxiliaryBaseAddressDefs
    {
        internal static readonly uint AuxiliaryBaseAddress = 0xA20000;
        internal static readonly uint AuxiliaryAddressMask = 0x1FFFF;
        internal static readonly uint AuxiliarySourcePos = 17;
        internal static readonly uint AuxiliarySourceMask = 0x20000;
    }
}
