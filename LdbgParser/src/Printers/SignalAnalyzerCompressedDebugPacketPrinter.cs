/*
 * Prints a compressed signal-analyzer packet: its name, the last known timestamp, the
 * trace-arbiter time when present, then one line per data word. Each line takes up to four signal
 * changes off the front of the packet's SignalsList. Printing therefore consumes the list, and a
 * second print of the same packet shows fewer changes.
 */
using System.Text;

namespace LdbgParser.Printers
{
    using Packets.Wifi.WifiPackets;
    internal class SignalAnalyzerCompressedDebugPacketPrinter : IDebugPacketStringBuilder
    {
        public string GetDebugPacketString(PacketStringBuilderInfo printInfo)
        {
            var strBuilder = new StringBuilder();
            var debugPacket = printInfo.Debugpacket as SignalAnalyzerCompressedDebugPacket;

            if (debugPacket == null)
            {
                return "";
            }

            strBuilder.AppendLine(debugPacket.PrintName);
            strBuilder.AppendLine($"\tsystime \t" +
                "0x" + printInfo.LastKnownTimestamp.ToString("x8") + $" \t systime " + printInfo.LastKnownTimestamp.GetTimestampInMsecString() + ",");
            // Returns null when there is no trace-arbiter timestamp, and appending null adds
            // nothing.
            strBuilder.Append(TraceArbiterDebugPrinter.GetTraceArbiterSystemTimeString(debugPacket));

            foreach (var data in debugPacket.DataArray)
            {
                strBuilder.AppendLine("\tnew_analyzer \t" + "0x" + data.ToString("x8") + " \t" + PrintCurrentLine(debugPacket , printInfo));
            }

            return strBuilder.ToString();
        }

        private string PrintCurrentLine(SignalAnalyzerCompressedDebugPacket p, PacketStringBuilderInfo printInfo)
        {
            var strBuilder = new StringBuilder();
            int numOfLoop = System.Math.Min(4 , p.SignalsList.Count);
            // A snapshot is taken so index i still matches the item being removed from the front
            // of the live list.
            var signalList = p.SignalsList.ToArray();
            for (var i = 0; i < numOfLoop; i++)
            {
                var s = signalList[i];
                strBuilder.Append(PrintOneSignal(s, p, printInfo));
                p.SignalsList.RemoveAt(0);                
            }

            return strBuilder.ToString();
        }

        private string PrintOneSignal(SignalAnalyzerCompressedDebugPacket.SignalChange s, SignalAnalyzerCompressedDebugPacket p, PacketStringBuilderInfo printInfo)
        {
            string result = "";
            // A rise prints "v " and any other change type prints "^ ".
            if (s.Type == SignalAnalyzerCompressedDebugPacket.SignalChangeType.SignalRise)
            {
                result += "v ";
            }
            else
            {
                result += "^ ";
            }

            var  signalName =  printInfo.Parser.GetSignalAnalyzerNamesMap().GetSignalName(p.Index, s.GroupNumber, s.SignalNumber, p.LdbgIndex);
            // A change with no known name is dropped entirely, including its arrow, yet the caller
            // still removes it from the list.
            if (signalName == null)
            {
                return "";
            }

            result += signalName + ",";
            return result;
        }
    }
}
