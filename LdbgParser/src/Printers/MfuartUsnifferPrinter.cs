/*
 * Renders an Mfuart usniffer debug packet as text. The usniffer parser chosen by the packet type
 * maps the event id to an event structure, and that structure prints the header. Events whose name
 * contains "PRINT" or matches TRM_LOG plus a digit then get a line built from a format string,
 * looked up by id in the debug-print or TRM table and filled with the packet's remaining data
 * words. Packets whose exact type is MfuartPcSamplingPacket also get a call or interrupt line,
 * with addresses resolved to function names through the shared static MemLayout.
 */
using LdbgParser.Packets;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LdbgParser.Printers
{
    using LdbgParser.Packets.Mfuart.MfuartPackets;
    using Types.Extensions.String;

    internal class MfuartUsnifferPrinter : IDebugPacketStringBuilder
    {
        public string GetDebugPacketString(PacketStringBuilderInfo printInfo)
        {
            var strBuilder = new StringBuilder();

            // The direct cast throws for a packet of any other type, so only a null packet reaches
            // the empty result.
            var debugPacket = (MfuartUsnifferDebugPacket)printInfo.Debugpacket;
            if (debugPacket != null )
            {
                // When the id is unknown, usEvent stays null and no event text is printed, but the
                // PC sampling branch below still runs.
                printInfo.Parser.GetUSnifferParser(debugPacket.PacketType).MapEventIdToStructure.TryGetValue(debugPacket.EventId, out var usEvent);
                if (usEvent != null)
                {
                    strBuilder.Append(usEvent.Print(printInfo, debugPacket.SourceName,
                        printInfo.Parser.GetUSnifferParser(debugPacket.PacketType).PrintShortVersion));

                    if (usEvent.Name.Contains("PRINT"))
                    {
                        strBuilder.AppendLine(this.CreateArcDebugString(debugPacket, printInfo.Parser));
                    }

                    else if (Regex.IsMatch(usEvent.Name, @"TRM_LOG\d"))
                    {
                        strBuilder.AppendLine(this.CreateTrmDebugString(debugPacket, printInfo.Parser));
                    }
                }

                // This is an exact type comparison, so a class derived from MfuartPcSamplingPacket
                // is not treated as PC sampling here.
                if (debugPacket.GetType() == typeof(MfuartPcSamplingPacket))
                {
                    // The event name decides the line format; a null name, or any name other than
                    // the three below, adds nothing.
                    var packetEventName = printInfo.Parser.GetUSnifferParser(debugPacket.PacketType).GetEventName(debugPacket);

                    if (packetEventName != null)
                    {
                        if (packetEventName.Equals("DIRECT_FUNC_CALL"))
                        {
                            strBuilder.AppendLine(this.ParseDirectFuncCalls(debugPacket as MfuartPcSamplingPacket));
                        }

                        else if (packetEventName.Equals("INDIRECT_FUNC_CALL"))
                        {
                            strBuilder.AppendLine(this.ParseIndirectFuncCalls(debugPacket as MfuartPcSamplingPacket));
                        }

                        else if (packetEventName.Equals("INTERRUPT"))
                        {
                            strBuilder.AppendLine(this.ParseInterrupt(debugPacket as MfuartPcSamplingPacket));
                        }
                    }
                }
            }

            return strBuilder.ToString();
        }

        private string CreateArcDebugString(MfuartUsnifferDebugPacket p, LdbgParser.Parsers.IParser parser)
        {
            // Only the low 19 bits of the first data word select the string: 0x00A80012 & 0x7FFFF
            // gives 0x12. If the table returns null, the generic builder returns an empty string.
            string rawString = parser.GetUSnifferParser(p.PacketType).DebugPrintsTable.GetDebugString(p.DataArray[0] & 0x7FFFFu);
            return this.CreateGenericDebugString(p, rawString);
        }

        private string CreateTrmDebugString(MfuartUsnifferDebugPacket p, LdbgParser.Parsers.IParser parser)
        {
            string rawString = parser.GetUSnifferParser(p.PacketType).TrmDebugPrintsTable.GetDebugString(p.DataArray[0] & 0x7FFFFu);
            return this.CreateGenericDebugString(p, rawString);
        }

        private string CreateGenericDebugString(DebugPacket p, string rawString)
        {
            if (rawString == null)
            {
                return string.Empty;
            }

            // The first data word is the string id, so only the words after it become format
            // arguments, in order.
            var args = p.DataArray.Skip(1).Cast<object>().ToArray();
            var stringBuilder = new StringBuilder();

            // Counts '%' characters by splitting: "x=%d y=%x" splits into three parts, giving 2.
            int strNum = rawString.Split('%').Length - 1;

            string messageString;
            // If formatting throws, the unformatted string is printed with an "[Error]" tag
            // instead of failing the whole packet.
            try
            {
                 messageString = rawString.FromCStyleFormat(args);
                 stringBuilder.Append($"  STR0x{strNum}:  ");
            }

            catch
            {
                messageString = rawString;
                stringBuilder.Append($"[Error] STR0x{strNum}:  ");
            }

            stringBuilder.Append($"{"\""}{messageString}{"\""}");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The PC is the low 20 bits of the first data word shifted left by one, so 0x00012345
        /// becomes 0x2468A. That same PC yields both the caller name and the call target, and
        /// without a MemLayout both names print as "__undefined__".
        /// </summary>
        private string ParseDirectFuncCalls(MfuartPcSamplingPacket packet)
        {
            // Sometimes the debug packet contains 2 dw
            uint pc = (packet.DataArray[0] & 0x000FFFFF) << 1;
            var memLayout = MfuartPcSamplingPacket.MemLayout;
            var destinationFunc = memLayout?.GetDestFunc(pc);
            var srcFunc = memLayout?.Pc2Func(pc);

            return $"    FUNC call {srcFunc ?? "__undefined__"} (0x{pc.ToString("x")}) --> {destinationFunc ?? "__undefined__"}()";
        }

        /// <summary>
        /// Needs at least two data words. The second word is masked and shifted like the PC to give
        /// the target address, which is printed and also resolved to a name.
        /// </summary>
        private string ParseIndirectFuncCalls(MfuartPcSamplingPacket packet)
        {
            // Sometimes the debug packet contains 2 dw
            uint pc = (packet.DataArray[0] & 0x000FFFFF) << 1;
            uint funcAddr = (packet.DataArray[1] & 0x000FFFFF) << 1;
            var destFuncName = MfuartPcSamplingPacket.MemLayout?.Pc2Func(funcAddr);
            var funcName = MfuartPcSamplingPacket.MemLayout?.Pc2Func(pc);
            return $"    FUNC call {funcName ?? "__undefined__"} (0x{pc.ToString("x")}) --> {destFuncName ?? "__undefined__"}() (0x{funcAddr.ToString("x")})";
        }

        /// <summary>
        /// The second word is shown only as the IRQ vector value, after the same mask and shift;
        /// only the interrupted PC is resolved to a function name.
        /// </summary>
        private string ParseInterrupt(MfuartPcSamplingPacket packet)
        {
            // Sometimes the debug packet contains 2 dw
            uint curDw = (packet.DataArray[0] & 0x000FFFFF) << 1;
            uint NextDw = (packet.DataArray[1] & 0x000FFFFF) << 1;
            var memLayout = MfuartPcSamplingPacket.MemLayout;
            var funcName = memLayout?.Pc2Func(curDw);
            return $"    INTERRUPT {funcName ?? "__undefined__"} (0x{curDw.ToString("x")}) --> IRQ_VEC[0x{NextDw.ToString("x")}]";
        }
    }
}
