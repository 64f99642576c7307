/*
 * Compressed UMAC periphery trace: keeps the base class's decoding, adds two candidate addresses,
 * and maps its own event ids to UMAC source names.
 */
using LdbgParser.Packets.Attributes;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    internal class UmacCpuPeriphCompressedTraceDebugPacket : CpuPeriphCompressedTraceDebugPacket
    {
        public UmacCpuPeriphCompressedTraceDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            // The upper 16 bits of the first data dword are multiplied by 4; for example,
            // 0x00300000 gives offset 0xC0 and addresses 0xD000C0 and 0xE000C0. An empty data
            // array throws here, and the factory turns that into an error packet.
            uint targetOffset = (DataArray[0] >> 16) << 2;
            PerAddresses.Add(0xd00000 + targetOffset);
            PerAddresses.Add(0xe00000 + targetOffset);
        }

        protected override void CalculateOperation()
        {
            // Valid ids are 0x24, 0x25, 0x27, 0x2c, 0x2d and 0x2f; any other id marks the sample
            // invalid.
            switch (EventId)
            {
                case 36:
                    Source = "UMAC_PERIPH_RD_BYTE";
                    break;
                case 37:
                    Source = "UMAC_PERIPH_RD_WORD";
                    break;
                case 39:
                    Source = "UMAC_PERIPH_RD_DW";
                    break;
                case 44:
                    Source = "UMAC_PERIPH_WR_BYTE";
                    IsWrite = true;
                    break;
                case 45:
                    Source = "UMAC_PERIPH_WR_WORD";
                    IsWrite = true;
                    break;
                case 47:
                    Source = "UMAC_PERIPH_WR_DW";
                    IsWrite = true;
                    break;
                default:
                    ValidSample = false;
                    break;
            }
        }
    }
}
