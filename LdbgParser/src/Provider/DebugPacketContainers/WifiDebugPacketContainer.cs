/*
 * Packet container for the Wifi mode. It pins the element type to IWifiDebugPacket and the parser
 * to WifiParser, passing both to the base.
 */
using System.Collections.Generic;
using LdbgParser.Packets.Wifi.WifiPackets;
using LdbgParser.Parsers;

namespace LdbgParser.Provider.DebugPacketContainers
{
  internal class WifiDebugPacketContainer : DebugPacketContainer<IWifiDebugPacket>
  {
    internal WifiDebugPacketContainer(IEnumerable<IWifiDebugPacket> wifiDebugPackets,
      ContextConfiguration contextConfiguration, WifiParser wifiParser)
      : base(wifiDebugPackets, contextConfiguration, wifiParser)
    {
    }
  }
}
