/*
 * Master IDs matched against sub-field text; NotDefined supplies the fallback source name.
 */
namespace LdbgParser.Packets.Auxiliary.AuxiliaryPackets.Defs
{
    internal enum AuxMasterIds : uint
    {
        Umac = 1,
        Lmac1 = 3,
        Lmac2 = 5,
        Scu = 6,
        NotDefined = 16,
    }
}
