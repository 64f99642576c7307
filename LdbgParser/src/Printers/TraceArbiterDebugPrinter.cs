/*
 * Builds the optional "tasystime" line that printers append after their own timestamp.
 */
using LdbgParser.Packets;

namespace LdbgParser.Printers
{
    static class TraceArbiterDebugPrinter
    {
        private const string TraceArbiterSystemTimeIndicator = "tasystime";
        
        /// <summary>
        /// Returns null when the packet has no trace-arbiter timestamp; otherwise the value appears
        /// as eight hex digits and again with three decimals.
        /// </summary>
        internal static string GetTraceArbiterSystemTimeString(IDebugPacket debugPacket)
        {
            if (!debugPacket.TraceArbiterTimestamp.HasValue)
            {
                return null;
            }

            return "  " + TraceArbiterSystemTimeIndicator.PadRight(25) + "0x" + $"{debugPacket.TraceArbiterTimestamp:X8}"
                + "   " + TraceArbiterSystemTimeIndicator + " " + $"{debugPacket.TraceArbiterTimestamp:F3}" + ",";
        }
    }
}
