/*
 * Holds a single frequency constant for auxiliary timing.
 */
namespace LdbgParser.Packets.Auxiliary.AuxiliaryPackets.Defs
{
    internal static class AuxiliaryTimeDefs
    {
        internal static readonly uint AuxiliaryTimeFrequency = 25;
    }
}
