/*
 * Packet container for the Mfuart mode. It pins the element type to IMfuartDebugPacket and the
 * parser to MfuartParser, passing both to the base.
 */
using System.Collections.Generic;
using LdbgParser.Packets.Mfuart.MfuartPackets;
using LdbgParser.Parsers;

namespace LdbgParser.Provider.DebugPacketContainers
{
  internal class MfuartDebugPacketContainer : DebugPacketContainer<IMfuartDebugPacket>
  {
    internal MfuartDebugPacketContainer(IEnumerable<IMfuartDebugPacket> mfuartDebugPackets,
      ContextConfiguration contextConfiguration, MfuartParser mfuartParser)
      : base(mfuartDebugPackets, contextConfiguration, mfuartParser)
    {
    }
  }
}
