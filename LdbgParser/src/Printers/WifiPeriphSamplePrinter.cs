/*
 * Turns peripheral register accesses into text. A sample packet's addresses are resolved to a
 * register through the periph parser's address map. Its value is then printed either as a compact
 * header with subfields wrapped four per line or as a multi-line block, depending on the
 * configuration, with subfields taken from the name-to-subfields map. WMAL indirect-command writes
 * queue PHY register addresses in state kept on the periph parser, and later WMAL_MRSPF responses
 * take them from the front of that queue, so packets must be printed in capture order for reads to
 * match requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LdbgParser;
using LdbgParser.Packets;
using LdbgParser.Parsers;
using LdbgParser.Packets.Wifi.WifiPackets;

namespace LdbgParser.Printers
{
    internal class WifiPeriphSamplePrinter : IDebugPacketStringBuilder
    {

        public string GetDebugPacketString(PacketStringBuilderInfo printInfo)
        {
            return PrintPeriphSampleToStream(printInfo);

        }

        private string PrintPeriphSampleToStream(PacketStringBuilderInfo printInfo)
        {
            StringBuilder streamsb = new StringBuilder();

            //prefix according new timestamp
            string prefix = printInfo.IsTimestampNew ? " " : "+";
            // The timestamp marker is " " when the timestamp just changed and "+" when it repeats;
            // there is no marker while no non-zero timestamp has been seen.
            prefix = printInfo.LastKnownTimestamp == 0 ? string.Empty : prefix;

            // The direct cast requires the packet to be a PeriphSampleDebugPacket.
            var packet = (PeriphSampleDebugPacket)printInfo.Debugpacket;
            string phyAdditionalMsg = string.Empty;


            var register = GetRegister(packet.PerAddresses, printInfo.Parser);
            uint index = register.Index;
            string regName = register.Name;
            // A non-zero index is shown in brackets, so "REG" with index 3 gives "REG[3]".
            string regNameAndIndex = index > 0 ? string.Format("{0}[{1}]", regName, index) : regName;

            // Only the two UMAC packet types add the register image text, and only when it is
            // non-empty.
            if (packet is UmacPeriphTraceDebugPacket || packet is UmacCpuPeriphCompressedTraceDebugPacket)
            {
                regNameAndIndex = string.IsNullOrEmpty(register.Image) ?
                                   regNameAndIndex : $"{regNameAndIndex}    {register.Image}";
            }
                        
            string arrow = "-->";
            // Writes point toward the register ("<--") and reads point away from it ("-->").
            if (packet.IsWrite) { arrow = "<--"; }

            string shadowRegName = null;

            // Compressed format: one header line, then the subfields and any PHY message wrapped
            // four per line.
            if (printInfo.Config.IsUseCmprsFormat)
            {
                string streamHeader = "(" + prefix + printInfo.LastKnownTimestamp.GetTimestampInMsecString().PadLeft(6) + ") " +
                    packet.Source.PadRight(21) + regNameAndIndex.PadRight(regNameAndIndex.Length + 4) + arrow + " 0x" + packet.Data.ToString("x8");
                streamsb.AppendLine(streamHeader);

                //handle Shadow registers
                if (regName.StartsWith("WMAL_MIB_SHADOW_"))
                {
                    // The shadow name is used only for subfield decoding.
                    shadowRegName = WmalShdowMap.GetDspRegName(regName);
                }

                if (regName.Contains("WMAL_INDRCT_CMD") || regName.Contains("WMAL_MRSPF_"))
                {
                    ParseWmalIndirectCommand(regName, packet.Data, out phyAdditionalMsg, printInfo.Parser);
                }

                // The name is replaced only after ParseWmalIndirectCommand, so that parse still
                // matches on the original register name.
                if (shadowRegName != null)
                {
                    regName = shadowRegName;
                }

                // Each subfield text ends in a comma, so splitting leaves a final element that is
                // not printed. Six fields print as one line of four and one line of two, each
                // indented 20 spaces.
                string[] forDisplay = (GetSubFieldsDisplay(regName, packet.Data, printInfo.Parser) + phyAdditionalMsg).Split(',');
                {
                    int stringsToPrint = forDisplay.Length - 1; // Ignore the last comma
                    int idx = 0;
                    while (stringsToPrint > 0)
                    {
                        int numOfStrings = Math.Min(stringsToPrint, 4);
                        streamsb.Append("                    "); // 20 spaces at the beggining
                        for (int i = 0; i < numOfStrings; ++i)
                        {
                            streamsb.Append(forDisplay[idx + i] + ", ");
                        }

                        idx += numOfStrings;
                        streamsb.AppendLine();
                        stringsToPrint -= numOfStrings;
                    }
                }
            }
            else
            {
                // Verbose format: a source header, the timestamp, the last address, the data with
                // register name and direction, and then the subfield line.
                streamsb.AppendLine($"WIFI_LMAC {packet.Source}{packet.GetLdbgPrintName()}");
                streamsb.AppendLine("  systime" + "                   " + $"0x{printInfo.LastKnownTimestamp:x8}" +
                    $"   systime {prefix}{printInfo.LastKnownTimestamp.GetTimestampInMsecString()},");
                streamsb.AppendLine("  periph_addr" + "               " + "0x" + $"{packet.PerAddresses.Last():x8}");
                streamsb.AppendLine("  periph_data" + "               " + $"0x{packet.Data:x8}" +
                    $"   {regNameAndIndex.PadRight(26)}{arrow} 0x{packet.Data.ToString("x8")}");

                //prints Registers and match names
                streamsb.AppendLine(
                    "  REG_PARSE: " + " " + (GetSubFieldsDisplay(regName, packet.Data, printInfo.Parser)));
            }

            return streamsb.ToString();
        }

        /// <summary>
        /// Overload for a bare address and value, used for host-target packets. It prints the
        /// register line and its subfields without a timestamp or source.
        /// </summary>
        internal string PrintPeriphSampleToStream(uint regAddr, uint regVal, bool isWrite, IParser parser)
        {
            StringBuilder streamsb = new StringBuilder();

            string registerName = GetRegisterName(regAddr, parser, out uint index);

            string arrow = "-->";
            if (isWrite) { arrow = "<--"; }
            streamsb.AppendLine(
                "   " + " " +
                 registerName.PadRight(26) + " " + arrow + " 0x" + regVal.ToString("x8"));

            //prints Registers and match names
            streamsb.AppendLine(
                "   " + " " +
                    "REG_PARSE: " + " " + (GetSubFieldsDisplay(registerName, regVal, parser)));

            return streamsb.ToString();
        }

        /// <summary>
        /// Tries the address as given, then the address plus 0x00300000, so 0x1000 falls back to
        /// 0x301000. If neither is mapped, the name becomes "[0x1000]", which has no subfields. The
        /// index is 0 unless a register is found.
        /// </summary>
        string GetRegisterName(uint address, IParser parser, out uint index)
        {
            index = 0;
            if (parser.GetPeriphParser().MapAddresToRegister.TryGetValue(address, out var reg))
            {
                index = reg.Index;
                return reg.Name;
            }

            if (parser.GetPeriphParser().MapAddresToRegister.TryGetValue(address + 0x00300000, out reg))
            {
                index = reg.Index;
                return reg.Name;
            }

            return "[0x" + address.ToString("x") + "]";
        }

        /// <summary>
        /// Returns the first address, in order, that maps to a register. If none does, it returns a
        /// placeholder named after the last address in eight upper-case hex digits, so the sequence
        /// must not be empty.
        /// </summary>
        PeriphReg GetRegister(IEnumerable<uint> addresses, IParser parser)
        {
            foreach (var addr in addresses)
            {
                parser.GetPeriphParser().MapAddresToRegister.TryGetValue(addr, out var reg);
                if (reg != null)
                {
                    return reg;
                }
            }

            return new PeriphReg { Index = 0, Name = $"[0x{addresses.Last():X8}]" };
        }

        /// <summary>
        /// Concatenates every subfield display for the register name; an unknown name gives an
        /// empty string.
        /// </summary>
        string GetSubFieldsDisplay(string regName, uint val, IParser parser)
        {
            StringBuilder sb = new StringBuilder();
            if (parser.GetPeriphParser().MapNameToSubfields.TryGetValue(regName, out var subfields))
            {
                foreach (var subfield in subfields)
                {
                    sb.Append(subfield.GetDisplay(val, true));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Tracks WMAL indirect PHY reads in the periph parser's shared state. A WMAL_INDRCT_CMDn
        /// write queues addresses for WMAL n, taking the low 20 bits OR 0x00a00000 as the start and
        /// bits 20-23 plus one as the count, in 4-byte steps. For example, 0x00200010 queues
        /// 0xa00010, 0xa00014 and 0xa00018. A WMAL_MRSPF_n access removes the oldest queued address
        /// and decodes the data against that register's subfields. Returns whether either name
        /// matched, or false when n is outside the queue array.
        /// </summary>
        private bool ParseWmalIndirectCommand(string regName, uint regData, out string msg, IParser p)
        {
            uint phyRegAddress = 0;
            var matchFound = false;
            msg = "";

            var match = Regex.Match(regName, "WMAL_INDRCT_CMD(\\d+)");
            if (match.Success)
            {
                matchFound = true;
                int wmalNumber = Convert.ToInt32(match.Groups[1].Value);
                if (wmalNumber >= p.PeriphParser.PendingPhyRegRd.Length)
                {
                    return false;
                }

                // The first request after a response clears the queue, dropping addresses whose
                // responses never arrived, while consecutive requests accumulate.
                if (!p.PeriphParser.IsLastWmalOperationPush)
                {
                    p.PeriphParser.PendingPhyRegRd[wmalNumber].Clear();
                }

                p.PeriphParser.IsLastWmalOperationPush = true;
                uint curAddr = 0x00a00000 | ((regData & 0xfffff));
                int repCount = (int)((regData >> 20) & 0xf) + 1;
                for (int i = 0; i < repCount; ++i)
                {
                    p.PeriphParser.PendingPhyRegRd[wmalNumber].Add(curAddr + (uint)(i * 4));
                }
            }

            match = Regex.Match(regName, "WMAL_MRSPF_(\\d+)");
            if (match.Success)
            {
                p.PeriphParser.IsLastWmalOperationPush = false;
                matchFound = true;
                int wmalNumber = Convert.ToInt32(match.Groups[1].Value);
                if (wmalNumber >= p.PeriphParser.PendingPhyRegRd.Length)
                {
                    return false;
                }

                // A response with nothing queued is reported as missing a read request.
                if (p.PeriphParser.PendingPhyRegRd[wmalNumber].Count < 1)
                {
                    msg = " (missing rd_req)";
                }
                else
                {
                    phyRegAddress = p.PeriphParser.PendingPhyRegRd[wmalNumber][0];
                    p.PeriphParser.PendingPhyRegRd[wmalNumber].RemoveAt(0);
                    var reg = GetRegisterName(phyRegAddress, p, out _);
                    msg = "PHY_REG_PARSE : " + reg + " - " + (GetSubFieldsDisplay(reg, regData, p));
                }
            }

            return matchFound;
        }
    }
}
