/*
 * Packet container for the Auxiliary mode. It only fixes the element type to IAuxiliaryDebugPacket
 * and the parser to AuxiliaryParser, passing both to the base.
 */
using System.Collections.Generic;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets;
using LdbgParser.Parsers;

namespace LdbgParser.Provider.DebugPacketContainers
{
  internal class AuxiliaryDebugPacketContainer : DebugPacketContainer<IAuxiliaryDebugPacket>
  {
    internal AuxiliaryDebugPacketContainer(IEnumerable<IAuxiliaryDebugPacket> auxDebugPackets,
      ContextConfiguration contextConfiguration, AuxiliaryParser auxiliaryParser)
      : base(auxDebugPackets, contextConfiguration, auxiliaryParser)
    {
    }
  }
}
