/*
 * Formats an auxiliary NCF usniffer packet as three lines. The first holds its event name. The
 * second is a systime line with the raw timestamp as 8 hex digits and its millisecond form. The
 * third is an event line with the label ncfbits and the NcfBits value. The millisecond form is
 * computed once with AuxiliaryTimeFrequency and used on both later lines.
 */
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets.Defs;
using System.Text;

namespace LdbgParser.Printers
{
    internal class AuxiliaryNcfUsnifferPrinter : IDebugPacketStringBuilder
    {
        public string GetDebugPacketString(PacketStringBuilderInfo printInfo)
        {
            var debugPacket = printInfo.Debugpacket as AuxiliaryRNcfUsnifferDebugPacket;

            var stringBuilder = new StringBuilder();
            var timestamp = debugPacket.Timestamp.GetTimestampInMsecString(AuxiliaryTimeDefs.AuxiliaryTimeFrequency);

            stringBuilder.AppendLine($"{debugPacket.EventName}");
            var timestampString = string.Format("{0,2} systime {1,18}0x{2:x8}{3,5}systime {4}", string.Empty, string.Empty, debugPacket.Timestamp, string.Empty, timestamp);
            stringBuilder.AppendLine(timestampString);
            var evinfo = string.Format(
                "{0,3}{1} {2}  {3} {4,24} {5}",
                string.Empty,
                debugPacket.EventName,
                timestamp,
                "NcfBits".ToLower(),
                string.Empty,
                debugPacket.NcfBits);

            stringBuilder.AppendLine(evinfo);
            return (stringBuilder.ToString());
        }
    }
}
