/*
 * UMAC periphery trace that reuses the LARC periphery decoding and replaces only the mapping from
 * event id to operation and source name.
 */
namespace LdbgParser.Packets.Wifi.WifiPackets
{
    internal class UmacPeriphTraceDebugPacket : LarcPeriphTraceDebugPacket
    {
        internal UmacPeriphTraceDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
        }

        /// <summary>
        /// Ids 32, 33, 35, 40, 41 and 43 (0x20, 0x21, 0x23, 0x28, 0x29 and 0x2b) are the LARC ids
        /// shifted by 0x20. Unlike TRM, Source carries no LDBG index, and any other id marks the
        /// sample invalid.
        /// </summary>
        protected override void CalculateOperation()
        {
            switch (EventId)
            {
                case 32:
                    Operation = LarcAccessType.ReadByte;
                    Source = "UMAC_PERIPH_RD_BYTE";
                    break;
                case 33:
                    Operation = LarcAccessType.ReadWord;
                    Source = "UMAC_PERIPH_RD_WORD";
                    break;
                case 35:
                    Operation = LarcAccessType.ReadDword;
                    Source = "UMAC_PERIPH_RD_DW";
                    break;
                case 40:
                    Operation = LarcAccessType.WriteByte;
                    Source = "UMAC_PERIPH_WR_BYTE";
                    IsWrite = true;
                    break;
                case 41:
                    Operation = LarcAccessType.WriteWord;
                    Source = "UMAC_PERIPH_WR_WORD";
                    IsWrite = true;
                    break;
                case 43:
                    Operation = LarcAccessType.WriteDword;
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
