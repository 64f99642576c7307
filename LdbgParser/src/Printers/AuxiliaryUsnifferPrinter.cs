/*
 * Formats an auxiliary usniffer register access as one header line followed by the register's
 * subfield displays. The header joins a timestamp, source and event names, the register name from
 * the parser's peripheral map, the CRF source, a direction arrow and the 8-digit hex value.
 * Non-empty subfield displays follow four per line.
 */
using System.Text;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets.Defs;
using LdbgParser.Parsers;
using System.Linq;

namespace LdbgParser.Printers
{
    internal class AuxiliaryUsnifferPrinter : IDebugPacketStringBuilder
    {
        public string GetDebugPacketString(PacketStringBuilderInfo printInfo)
        {
            var debugPacket = printInfo.Debugpacket as AuxiliaryUsnifferDebugPacketBase;
            PeriphRegistersMap parser = printInfo.Parser.GetPeriphParser();

            var stringBuilder = new StringBuilder();
            // The + prefix is left off when LastKnownTimestamp is 0 or IsTimestampNew is set.
            var doNotPrintPlus = printInfo.LastKnownTimestamp == 0 || printInfo.IsTimestampNew;

            var timestampString = "(" + (doNotPrintPlus ? string.Empty : "+") + debugPacket.Timestamp.GetTimestampInMsecString(AuxiliaryTimeDefs.AuxiliaryTimeFrequency) + ") ";
            var registerName = parser.GetRegisterName(debugPacket.Address, out var index);
            // Any event name containing WR is shown with <--, all others with -->.
            var readOrWrite = debugPacket.EventName.Contains("WR") ? "<--" : "-->";

            var evinfo = string.Format(
                "{0}{1}_{2}{3,3}{4}{5,5}{6}{7,26}{8} 0x{9:x8}",
                timestampString,
                debugPacket.SourceName,
                debugPacket.EventName,
                string.Empty,
                registerName,
                string.Empty,
                debugPacket.CrfSource,
                string.Empty,
                readOrWrite,
                debugPacket.Value);

            stringBuilder.AppendLine(evinfo);

            var subsList = parser.GetSubFieldsDisplays(registerName, debugPacket.Value, false).Where(s => !string.IsNullOrEmpty(s)).ToList();
            for (var pos = 0; pos < subsList.Count; pos += 4)
            {
                var listToPrint = subsList.Skip(pos).Take(4);

                // Indent is the position after the last ')' in the header plus 7, e.g. ')' at
                // index 12 gives 20 spaces; entries are joined with one space.
                var listStr = string.Empty.PadRight(evinfo.LastIndexOf(")", System.StringComparison.Ordinal) + 1 + 7) + string.Join(string.Empty.PadRight(1), listToPrint);
                stringBuilder.AppendLine(listStr);
            }

            return stringBuilder.ToString();
        }
    }
}
