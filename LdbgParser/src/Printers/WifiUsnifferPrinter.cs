/*
 * Renders a WiFi usniffer debug packet and its subtypes as text. Like the Mfuart printer, it
 * prints the event structure looked up by event id and, for print and TRM_LOG events, a formatted
 * debug string, here prefixed with the packet timestamp. Exact packet types then add more:
 * host-target packets print a register access through WifiPeriphSamplePrinter, LMAC packets with
 * event ids 180-182 print a block of PC trace addresses, and PC sampling packets print call or
 * interrupt lines. The static PcSamplingPacket.CurCpuIndex is set along the way and is shared with
 * later function-name lookups.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LdbgParser.Printers
{
    using LdbgParser.Packets.Wifi.WifiPackets;
    using Types.Extensions.String;

    internal class WifiUsnifferPrinter : IDebugPacketStringBuilder
    {
        public string GetDebugPacketString(PacketStringBuilderInfo printInfo)
        {
            var strBuilder = new StringBuilder();

            var debugPacket = printInfo.Debugpacket as WifiUsnifferDebugPacket;
            if (debugPacket != null )
            {

                // These are exact type checks: the base type selects CPU 0 and the UMAC type
                // selects CPU 1, while other subtypes leave the current index unchanged.
                if (debugPacket.GetType() == typeof(WifiUsnifferDebugPacket))
                {
                    PcSamplingPacket.CurCpuIndex = 0;
                }

                else if (debugPacket.GetType() == typeof(UmacUsnifferDebugPacket))
                {
                    PcSamplingPacket.CurCpuIndex = 1;
                }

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

                if (debugPacket.GetType() == typeof(HostTargetDebugPacket))
                {
                    try
                    {
                        // EventId 0 marks a write. The first data word is shifted left by 2, so
                        // 0x100 becomes address 0x400, and the second word is the value.
                        bool isWrite = debugPacket.EventId == 0;
                        WifiPeriphSamplePrinter printer = new WifiPeriphSamplePrinter();
                        strBuilder.AppendLine($"{printer.PrintPeriphSampleToStream(debugPacket.DataArray[0] << 2, debugPacket.DataArray[1], isWrite, printInfo.Parser)}");
                    }
                    catch
                    {
                        // Any failure while printing the access marks the sample invalid and adds
                        // no text for it.
                        debugPacket.ValidSample = false;
                    }
                }

                else if (debugPacket.GetType() == typeof(LmacDebugPacket))
                {
                    // Event ids 180, 181 and 182 select the UMAC, LMAC1 and LMAC2 trace blocks;
                    // both LMAC blocks resolve names with CPU index 0.
                    if (debugPacket.EventId == 180)
                    {
                        strBuilder.Append(this.PrintPcTraceBlockToStream("UMAC_PC", 1, debugPacket, printInfo.Config));
                    }

                    else if (debugPacket.EventId == 181)
                    {
                        strBuilder.Append(this.PrintPcTraceBlockToStream("LMAC1_PC", 0, debugPacket, printInfo.Config));
                    }

                    else if (debugPacket.EventId == 182)
                    {
                        strBuilder.Append(this.PrintPcTraceBlockToStream("LMAC2_PC", 0, debugPacket, printInfo.Config));
                    }
                }

                else if (debugPacket.GetType() == typeof(PcSamplingPacket))
                {
                    var packetEventName = printInfo.Parser.GetUSnifferParser(debugPacket.PacketType).GetEventName(debugPacket);

                    if (packetEventName != null)
                    {
                        if (packetEventName.Equals("DIRECT_FUNC_CALL"))
                        {
                            strBuilder.AppendLine(this.ParseDirectFuncCalls(debugPacket as PcSamplingPacket));
                        }

                        else if (packetEventName.Equals("INDIRECT_FUNC_CALL"))
                        {
                            strBuilder.AppendLine(this.ParseIndirectFuncCalls(debugPacket as PcSamplingPacket));
                        }

                        else if (packetEventName.Equals("INTERRUPT"))
                        {
                            strBuilder.AppendLine(this.ParseInterrupt(debugPacket as PcSamplingPacket));
                        }
                    }       
                }
            }

            return strBuilder.ToString();
        }

        private string CreateArcDebugString(WifiUsnifferDebugPacket p, LdbgParser.Parsers.IParser parser)
        {
            // The low 19 bits of the first word pick the format string.
            string rawString = parser.GetUSnifferParser(p.PacketType).DebugPrintsTable.GetDebugString(p.DataArray[0] & 0x7FFFF);
            return this.CreateGenericDebugString(p, rawString);
        }

        private string CreateTrmDebugString(WifiUsnifferDebugPacket p, LdbgParser.Parsers.IParser parser)
        {
            string rawString = parser.GetUSnifferParser(p.PacketType).TrmDebugPrintsTable.GetDebugString(p.DataArray[0] & 0x7FFFF);
            return this.CreateGenericDebugString(p, rawString);
        }

        /// <summary>
        /// Same formatting as the Mfuart variant, except the message is prefixed by the packet
        /// timestamp divided by 1000 with three decimals (12345 gives "12.345") and is not quoted.
        /// </summary>
        private string CreateGenericDebugString(WifiUsnifferDebugPacket p, string rawString)
        {
            if (rawString == null)
            {
                return string.Empty;
            }

            var args = p.DataArray.Skip(1).Cast<object>().ToArray();
            var stringBuilder = new StringBuilder();

            int strNum = rawString.Split('%').Length - 1;


            string messageString;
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

            stringBuilder.Append($"{(p.Timestamp/1000.0).ToString("0.000")} {messageString}");
            return stringBuilder.ToString();
        }

        private string ParseDirectFuncCalls(PcSamplingPacket packet)
        {
            // Sometimes the debug packet contains 2 dw
            uint pc = (packet.DataArray[0] & 0x000FFFFF) << 1;
            // Layouts are per CPU and indexed by the packet's Index, and a null entry gives
            // "__undefined__" names. The PC is derived the same way: low 20 bits shifted left by
            // one.
            var memLayout = PcSamplingPacket.MemLayoutArr[packet.Index];
            var destinationFunc = memLayout?.GetDestFunc(pc);
            var srcFunc = memLayout?.Pc2Func(pc);

            return $"    FUNC call {srcFunc ?? "__undefined__"} (0x{pc.ToString("x")}) --> {destinationFunc ?? "__undefined__"}()";
        }

        private string ParseIndirectFuncCalls(PcSamplingPacket packet)
        {
            // Sometimes the debug packet contains 2 dw
            uint pc = (packet.DataArray[0] & 0x000FFFFF) << 1;
            uint funcAddr = (packet.DataArray[1] & 0x000FFFFF) << 1;

            var destFuncName = PcSamplingPacket.MemLayoutArr[packet.Index]?.Pc2Func(funcAddr);
            var funcName = PcSamplingPacket.MemLayoutArr[packet.Index]?.Pc2Func(pc);
            return $"    FUNC call {funcName ?? "__undefined__"} (0x{pc.ToString("x")}) --> {destFuncName ?? "__undefined__"}() (0x{funcAddr.ToString("x")})";
        }

        private string ParseInterrupt(PcSamplingPacket packet)
        {
            // Sometimes the debug packet contains 2 dw
            uint curDw = (packet.DataArray[0] & 0x000FFFFF) << 1;
            uint NextDw = (packet.DataArray[1] & 0x000FFFFF) << 1;

            var funcName = PcSamplingPacket.MemLayoutArr[packet.Index]?.Pc2Func(curDw);
            return $"    INTERRUPT {funcName ?? "__undefined__"} (0x{curDw.ToString("x")}) --> IRQ_VEC[0x{NextDw.ToString("x")}]";
        }

        /// <summary>
        /// The first two data words are the start and end addresses. Fewer than two words marks the
        /// sample invalid, and an end below the start or a span over 100 yields no text. Otherwise
        /// every fourth address from start to end inclusive gets a line, at most 26 for a span of
        /// 100. Each line is named through GetFuncAddressName, or shown as hex when unresolved.
        /// </summary>
        private string PrintPcTraceBlockToStream(string sourceName, uint cpuIndex, WifiUsnifferDebugPacket p, ContextConfiguration config)
        {
            StringBuilder streamsb = new StringBuilder();

            if (p.DataArray.Length < 2)
            {
                p.ValidSample = false;
                return streamsb.ToString();
            }

            uint startDw = p.DataArray[0];
            uint endDw = p.DataArray[1];
            if (startDw > endDw)
            {
                return streamsb.ToString();
            }

            if (endDw - startDw > 100)
            {
                return streamsb.ToString();
            }

            // Set before the loop so the name lookups use this block's CPU.
            PcSamplingPacket.CurCpuIndex = cpuIndex;

            for (var arcAddr = startDw; arcAddr <= endDw; arcAddr += 4)
            {
                var funcName = PcSamplingPacket.GetFuncAddressName(arcAddr, config.DevtracePath);
                if (funcName.Equals("__undefined__"))
                {
                    streamsb.AppendLine($"\t" + $"{sourceName} 0x{arcAddr:X}");
                }
                else
                {
                    streamsb.AppendLine($"\t" + sourceName + " " + funcName);
                }
            }

            return streamsb.ToString();
        }
    }
}
