/*
 * Prints a signal-analyzer sync packet. It writes a header naming the analyzer, the packet
 * timestamp when present and the trace-arbiter time, then one line per signal group listing the
 * name of every signal whose bit is set in that group's data word.
 */
using System;
using System.Text;

namespace LdbgParser.Printers
{
    using Packets.Wifi.WifiPackets;
    internal class SignalAnalyzerSyncDebugPacketPrinter : IDebugPacketStringBuilder
    {
        public string GetDebugPacketString(PacketStringBuilderInfo printInfo)
        {
            var strBuilder = new StringBuilder();

            if (printInfo.Debugpacket is SignalAnalyzerSyncDebugPacket debugPacket)
            {
               // Analyzer index 1 prints without a number (" WIFI_ANALYZER ANALYZER_SYNC"), while
               // index 3 gives " WIFI_ANALYZER3 ANALYZER_SYNC"; either is followed by
               // GetLdbgPrintName.
               if(debugPacket.Index == 1)
               strBuilder.AppendLine(" WIFI_ANALYZER" + " ANALYZER_SYNC" +
                debugPacket.GetLdbgPrintName());
               else
               strBuilder.AppendLine(" WIFI_ANALYZER" + debugPacket.Index +  " ANALYZER_SYNC" +
               debugPacket.GetLdbgPrintName());

                if (debugPacket.HasTimestamp)
                {
                    strBuilder.AppendLine($"\tsystime \t" + "0x" + debugPacket.Timestamp.ToString("x8") +
                        $" \tsystime {GetTimestampInMsecString(debugPacket.Timestamp)},");

                }
                strBuilder.Append(TraceArbiterDebugPrinter.GetTraceArbiterSystemTimeString(debugPacket));
               
                // Index 5 has 5 groups and every other index has 8, so DataArray must hold at
                // least that many words.
                int numOfLoop = debugPacket.Index == 5 ? 5 : 8;
                for (uint i = 0; i < numOfLoop; ++i)
                {
                    strBuilder.AppendLine($"\tgrp" + i +"_sync \t" + "0x" + debugPacket.DataArray[i].ToString("x8") +
                        $" \t{GetCurLine(debugPacket, debugPacket.DataArray[i], i, printInfo)}");
                }
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Divides by 1000 and keeps up to three decimals without trailing zeros: 12345 gives
        /// "12.345" and 12000 gives "12".
        /// </summary>
        private static string GetTimestampInMsecString(uint s)
        {
            return (s / 1000.0).ToString("0.###");
        }

        /// <summary>
        /// Walks the bits from least significant upward, so dw 0x5 names signals 0 and 2 of the
        /// group. The loop ends once no set bits remain, and a null name still adds ", ".
        /// </summary>
        string GetCurLine(SignalAnalyzerSyncDebugPacket p, uint dw, uint group, PacketStringBuilderInfo printInfo)
        {
            StringBuilder sb = new StringBuilder();
            uint i = 0;
            while (dw > 0)
            {
                if ((dw & 1) == 1)
                {
                    var signalName = printInfo.Parser.GetSignalAnalyzerNamesMap().GetSignalName(p.Index, group, i, p.LdbgIndex);
                    sb.Append(signalName).Append(", ");
                }
                dw >>= 1;
                ++i;
            }

            return sb.ToString();
        }
    }
}
