/*
 * Base for Wi-Fi packets that records which LDBG stream the header came from, so that event names
 * from LDBG2 can be tagged.
 */
using Newtonsoft.Json;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    /// <summary>
    /// TDD 0.3 - Wifi specific representation of a debug-packet.
    /// </summary>
    internal class WifiDebugPacket : DebugPacket, IWifiDebugPacket
    {
        [JsonIgnore] 
        public uint LdbgIndex;

        internal WifiDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            LdbgIndex = SetLdbgIndex();
        }

        /// <summary>
        /// Signature 0xeec gives 1; any other signature, such as 0xeeb when CDB is supported, gives
        /// 2.
        /// </summary>
        private uint SetLdbgIndex()
        {
            if (Signature != 0xeec)
            {
                return 2; // LDBG2
            }
            else
            {
                return 1; // LDBG
            }
        }

        /// <summary>
        /// Packet classes append this to their names; LDBG packets get nothing appended.
        /// </summary>
        public string GetLdbgPrintName()
        {
            if (LdbgIndex == 2)
            {
                return " WIFI_LDBG2 ";
            }
            return string.Empty;
        }

    }
}
