/*
 * Decodes a one-word compressed CPU peripheral access. The event id chooses the access type. The
 * upper 16 bits of the word give a word offset into a peripheral window, and the lower 16 bits
 * carry the data.
 */
using System.Diagnostics.CodeAnalysis;
using LdbgParser.Packets.Attributes;
using LdbgParser.Parsers;
using LdbgParser.Printers;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    class CpuPeriphCompressedTraceDebugPacket : PeriphSampleDebugPacket
    {
        [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
        public enum CpuCmprsAccessType
        {
            ReadByte = 0,
            ReadWord = 1,
            ReadDword = 2,
            WriteByte = 3,
            WriteWord = 4,
            WriteDword = 5,
        }

        public CpuPeriphCompressedTraceDebugPacket(DebugPacketInfo debugPacketInfo)
            : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new WifiPeriphSamplePrinter();

            // ValidSample may already be false here, because the base constructor runs
            // CalculateOperation before this body and unknown event ids clear it.
            if (!ValidSample || DataArray.Length != 1)
            {
                ValidSample = false;
                return;
            }

            // Example: 0x0010_ABCD gives offset 0x10, shifted to byte offset 0x40, so the address
            // is 0x00A0_0040 and Data is 0xABCD.
            PerAddresses.Add(0x00A0_0000 + ((DataArray[0] >> 16) << 2));
            Data = DataArray[0] & 0xFFFF;

            // Source was set by CalculateOperation during the base constructor.
            EventName = Source + GetLdbgPrintName();

            SetFields(debugPacketInfo.Parser);
            WriteOrRead = IsWrite ? "WR" : "RD";
        }

        protected override void CalculateOperation()
        {
            // Bit 3 of the id separates writes (0x0c, 0x0d, 0x0f) from reads (0x04, 0x05, 0x07),
            // and the low bits select byte, word or dword; IsWrite is set only for writes.
            switch (EventId)
            {
                case 0x04:
                    Source = "LMAC" + LdbgIndex + "_PERIPH_RD_BYTE";
                    break;
                case 0x05:
                    Source = "LMAC" + LdbgIndex + "_PERIPH_RD_WORD";
                    break;
                case 0x07:
                    Source = "LMAC" + LdbgIndex + "_PERIPH_RD_DW";
                    break;
                case 0x0c:
                    IsWrite = true;
                    Source = "LMAC" + LdbgIndex + "_PERIPH_WR_BYTE";
                    break;
                case 0x0d:
                    IsWrite = true;
                    Source = "LMAC" + LdbgIndex + "_PERIPH_WR_WORD";
                    break;
                case 0x0f:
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
