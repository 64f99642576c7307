/*
 * Base for auxiliary peripheral packets: it installs the periph printer and holds the Address,
 * Value and CrfSource properties that derived constructors fill.
 */
using LdbgParser.Packets.Attributes;
using LdbgParser.Printers;

namespace LdbgParser.Packets.Auxiliary.AuxiliaryPackets
{
    internal abstract class AuxiliaryUsnifferDebugPacketBase : DebugPacket, IAuxiliaryDebugPacket
    {
        internal AuxiliaryUsnifferDebugPacketBase(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new AuxiliaryUsnifferPrinter();
        }

        internal uint Address { get; set; }

        internal uint Value { get; set; }

        /// <summary>
        /// Stays null until a derived constructor resolves a source; it then holds the upper-cased
        /// AuxCrfSource name.
        /// </summary>
        internal string? CrfSource { get; set; }
    }
}
