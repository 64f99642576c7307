/*
 * Creates one Wi-Fi packet from packet info; the result may be null.
 */
using LdbgParser.Packets.Wifi.WifiPackets;

namespace LdbgParser.Packets.Wifi.Factory
{
    internal interface IWifiDebugPacketFactory
    {
        IWifiDebugPacket? CreateDebugPacket(DebugPacketInfo debugPacketInfo);
    }
}
