/*
 * Decodes a two-word LARC peripheral access: the first word is the address and the second is the
 * data. CalculateOperation, run by the base constructor, maps the event id to an access type, a
 * Source label and the write flag. The constructor then resolves the register and sets the RD/WR
 * label.
 */
using System.Diagnostics.CodeAnalysis;
using LdbgParser.Packets.Attributes;
using LdbgParser.Parsers;
using LdbgParser.Printers;
using Newtonsoft.Json;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    class LarcPeriphTraceDebugPacket : PeriphSampleDebugPacket
    {
        [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
        public enum LarcAccessType
        {
            ReadByte = 0,
            ReadWord = 1,
            ReadDword = 2,
            WriteByte = 3,
            WriteWord = 4,
            WriteDword = 5,
            Invalid = 6,
        }

        /// <summary>
        /// Set only by CalculateOperation; for ids outside the switch it keeps its default,
        /// ReadByte (0), while ValidSample marks the sample invalid.
        /// </summary>
        [JsonIgnore]
        public LarcAccessType Operation;

        public LarcPeriphTraceDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new WifiPeriphSamplePrinter();
            // ValidSample may already be false, because CalculateOperation ran in the base
            // constructor and clears it for unknown event ids.
            if (!ValidSample || DataArray.Length != 2)
            {
                ValidSample = false;
                return;
            }

            PerAddresses.Add(DataArray[0]);
            Data = DataArray[1];
            // Source already holds the label chosen by CalculateOperation.
            EventName = Source + GetLdbgPrintName();
            SetFields(debugPacketInfo.Parser);

            if (IsWrite)
            {
                WriteOrRead = "WR";
            }
            else
            {
                WriteOrRead = "RD";
            }
        }

        protected override void CalculateOperation()
        {
            // Bit 3 separates writes (0x08, 0x09, 0x0b) from reads (0x00, 0x01, 0x03), and the low
            // bits select byte, word or dword.
            switch (EventId)
            {
                case 0x00:
                    Operation = LarcAccessType.ReadByte;
                    Source = "LMAC" + LdbgIndex + "_PERIPH_RD_BYTE";
                    break;
                case 0x01:
                    Operation = LarcAccessType.ReadWord;
                    Source = "LMAC" + LdbgIndex + "_PERIPH_RD_WORD";
                    break;
                case 0x03:
                    Operation = LarcAccessType.ReadDword;
                    Source = "LMAC" + LdbgIndex + "_PERIPH_RD_DW";
                    break;
                case 0x08:
                    Operation = LarcAccessType.WriteByte;
                    IsWrite = true;
                    Source = "LMAC" + LdbgIndex + "_PERIPH_WR_BYTE";
                    break;
                case 0x09:
                    Operation = LarcAccessType.WriteWord;
                    IsWrite = true;
                    Source = "LMAC" + LdbgIndex + "_PERIPH_WR_WORD";
                    break;
                case 0x0b:
                    Operation = LarcAccessType.WriteDword;
                    Source = "LMAC" + LdbgIndex + "_PERIPH_WR_DW";
                    IsWrite = true;
                    break;
                default:
                    ValidSample = false;
                    break;
            }
        }
    }
}
