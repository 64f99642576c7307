/*
 * Decodes a TRM periphery access trace: the event id selects the access width and the direction,
 * and the two data dwords hold the address and the data.
 */
using LdbgParser.Packets.Attributes;
using LdbgParser.Printers;
using Newtonsoft.Json;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    [PacketData(Name = "TRM Perihpery")]
    internal class TrmPeriphTraceDebugPacket : PeriphSampleDebugPacket
    {
        public enum TrmAccessType
        {
            ReadByte = 0,
            ReadWord,
            ReadDword,
            WriteByte,
            WriteWord,
            WriteDword
        }

        [JsonIgnore] public TrmAccessType Operation;

        public TrmPeriphTraceDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new WifiPeriphSamplePrinter();

            // Any other length leaves the packet invalid, with no address, data or fields.
            if (DataArray.Length != 2)
            {
                ValidSample = false;
                return;
            }

            // The low 20 bits of the first dword are placed in the 0xA00000 region, so 0x12345678
            // gives 0xA45678.
            PerAddresses.Add(((DataArray[0] & 0xFFFFF) | 0xA00000));
            Data = DataArray[1];
            EventName = Source + GetLdbgPrintName();
            SetFields(debugPacketInfo.Parser);

            WriteOrRead = IsWrite ? "WR" : "RD";
        }

        /// <summary>
        /// Accepts only the six ids the factory routes here (0x10, 0x11, 0x13, 0x18, 0x19 and
        /// 0x1b), and bit 3 separates writes from reads. Source includes LdbgIndex, so event 27
        /// from LDBG2 gives "TRM2_PERIPH_WR_DW".
        /// </summary>
        protected override void CalculateOperation()
        {
            switch (EventId)
            {
                case 16:
                    Operation = TrmAccessType.ReadByte;
                    Source = "TRM" + LdbgIndex + "_PERIPH_RD_BYTE";
                    break;
                case 17:
                    Operation = TrmAccessType.ReadWord;
                    Source = "TRM" + LdbgIndex + "_PERIPH_RD_WORD";
                    break;
                case 19:
                    Operation = TrmAccessType.ReadDword;
                    Source = "TRM" + LdbgIndex + "_PERIPH_RD_DW";
                    break;
                case 24:
                    Operation = TrmAccessType.WriteByte;
                    Source = "TRM" + LdbgIndex + "_PERIPH_WR_BYTE";
                    IsWrite = true;
                    break;
                case 25:
                    Operation = TrmAccessType.WriteWord;
                    Source = "TRM" + LdbgIndex + "_PERIPH_WR_WORD";
                    IsWrite = true;
                    break;
                case 27:
                    Operation = TrmAccessType.WriteDword;
                    Source = "TRM" + LdbgIndex + "_PERIPH_WR_DW";
                    IsWrite = true;
                    break;
                default:
                    ValidSample = false;
                    break;
            }
        }
    }
}
