/*
 * Packet the factory returns when a typed packet's constructor throws; it is always marked
 * invalid.
 */
namespace LdbgParser.Packets.Wifi.WifiPackets
{
       /// <summary>
       /// TDD 0.3 - Debug-packet containing unrecognized data.
       /// </summary>
    internal class WifiErrorDebugPacket : DebugPacket, IErrorDebugPacket, IWifiDebugPacket
    {
        public WifiErrorDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            ValidSample = false;
        }


    }
}
