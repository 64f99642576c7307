/*
 * Formats an Mfuart log packet as a block of comma-terminated lines. It starts with a header
 * holding the source, the event name and the first data word in hex, then a systime line. Next
 * come message, parameter count, log group and severity, decoded from that first word by the
 * parser's logger, then one line per packet field. printInfo.Parser must be an MfuartParser or the
 * cast throws.
 */
using System.Text;
using LdbgParser.Parsers;

namespace LdbgParser.Printers
{
    internal class MfuartLogPrinter : IDebugPacketStringBuilder
    {
        public string GetDebugPacketString(PacketStringBuilderInfo printInfo)
        {
            var stringBuilder = new StringBuilder();
            var mfuartParser = (MfuartParser)printInfo.Parser;

            stringBuilder.AppendLine($"{printInfo.Debugpacket.SourceName} {printInfo.Debugpacket.EventName}".PadRight(21) + "0x" + printInfo.Debugpacket.DataArray[0].ToString("x8") + ",");
            // The hex value is the packet's own Timestamp, while the millisecond text comes from
            // LastKnownTimestamp with frequency 1.
            stringBuilder.AppendLine("  " + "systime".PadRight(25) + "0x" + printInfo.Debugpacket.Timestamp.ToString("x8") + "   systime " + printInfo.LastKnownTimestamp.GetTimestampInMsecString(1) + ",");

            stringBuilder.AppendLine("  message".PadRight(30) + mfuartParser.GetMfuartLoggerParser().GetMessage(printInfo.Debugpacket.DataArray[0]) + ",");
            stringBuilder.AppendLine("  param_num".PadRight(30) + mfuartParser.GetMfuartLoggerParser().GetParamNum(printInfo.Debugpacket.DataArray[0]) + ",");
            stringBuilder.AppendLine("  log group".PadRight(30) + mfuartParser.GetMfuartLoggerParser().GetLogGroup(printInfo.Debugpacket.DataArray[0]) + ",");
            stringBuilder.AppendLine("  severity".PadRight(30) + mfuartParser.GetMfuartLoggerParser().GetSeverity(printInfo.Debugpacket.DataArray[0]) + ",");
            foreach (var field in printInfo.Debugpacket.Fields)
            {
                stringBuilder.AppendLine("  " + field.Name.PadRight(28)  + "0x" + field.Value + ",");
            }

            return stringBuilder.ToString();
        }

        
    }
}
