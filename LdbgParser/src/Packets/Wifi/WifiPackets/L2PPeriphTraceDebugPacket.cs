/*
 * Decodes an L2P peripheral write from two words: the address (first word) and the data (second
 * word). The access is always a write, so the constructor sets Source, IsWrite and the event name
 * directly.
 */
using System.Diagnostics.CodeAnalysis;
using LdbgParser.Packets.Attributes;
using LdbgParser.Parsers;
using LdbgParser.Printers;
using Newtonsoft.Json;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    [PacketData(Name = "L2P Perihpery")]
    class L2PPeriphTraceDebugPacket : PeriphSampleDebugPacket
    {
        public L2PPeriphTraceDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new WifiPeriphSamplePrinter();
            if (DataArray.Length != 2)
            {
                ValidSample = false;
                return;
            }

            // The mask keeps bits 2 to 23, for example 0x12345677 becomes 0x345674.
            PerAddresses.Add(DataArray[0] & 0xFFFFFC);

            Data = DataArray[1];
            IsWrite = true;
            WriteOrRead = "WR";
            Source = string.Format("L2P{0} PERIPH_WR", LdbgIndex);
            EventName = "L2P_PERIPH_WR" + GetLdbgPrintName();
            SetFields(debugPacketInfo.Parser);
        }

        /// <summary>
        /// Left empty because the operation does not depend on the event id; the constructor sets
        /// everything.
        /// </summary>
        protected override void CalculateOperation()
        {
        }
    }
}
