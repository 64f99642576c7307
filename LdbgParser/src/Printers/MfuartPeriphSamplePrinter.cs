/*
 * Formats a peripheral register access from an AhbPeriphTraceDebugPacket in one of two layouts,
 * chosen by IsUseCmprsFormat. Both layouts resolve the address to a register name through the
 * parser's peripheral map. Both mark writes with <-- and reads with -->, and render the register's
 * subfields from the same map. Printed times come from LastKnownTimestamp, not from the packet.
 */
using LdbgParser.Packets.Mfuart.MfuartPackets;
using System;
using System.Text;

namespace LdbgParser.Printers
{
    internal class MfuartPeriphSamplePrinter : IDebugPacketStringBuilder
    {
        public string GetDebugPacketString(PacketStringBuilderInfo printInfo)
        {
            return PrintPeriphSampleToStream(printInfo);
        }

        public string PrintPeriphSampleToStream(PacketStringBuilderInfo printInfo) 
        {
            var stringBuilder = new StringBuilder();
            // Prefix is empty when LastKnownTimestamp is 0, a space when the timestamp is new, and
            // + otherwise.
            var prefix = printInfo.IsTimestampNew ? " " : "+";
            prefix = printInfo.LastKnownTimestamp == 0 ? "" : prefix;

            var ahbPeriphDebugPacket = (AhbPeriphTraceDebugPacket)printInfo.Debugpacket;

            var registerName = GetRegisterName(ahbPeriphDebugPacket.PerAddress, printInfo.Parser, out var index);
            // An index above 0 is shown in brackets, e.g. REG[3]; index 0 shows the bare name.
            var indexReg = index > 0 ? registerName + "[" + index.ToString() + "]" : registerName;
            var arrow = ahbPeriphDebugPacket.IsWrite ? "<--" : "-->";

            var timestampString = "(" + prefix + printInfo.LastKnownTimestamp.GetTimestampInMsecString(1).PadLeft(6) + ") ";

            if (printInfo.Config.IsUseCmprsFormat)
            {
                stringBuilder.AppendLine(timestampString +
                                   ahbPeriphDebugPacket.Source.PadRight(21) + indexReg.PadRight(26) + arrow + " 0x" + ahbPeriphDebugPacket.Data.ToString("x8"));
                // The text after the last comma is not printed: 'a 1,b 2,' splits into three
                // pieces and only the first two are written, four per line after 20 spaces, each
                // followed by ', '.
                var subfieldDisplays = GetSubfieldsDisplay(registerName, ahbPeriphDebugPacket.Data, printInfo.Parser).Split(',');
                var splitLength = subfieldDisplays.Length - 1;
                var pos = 0;
                while (splitLength > 0)
                {
                    var maxFields = Math.Min(splitLength, 4);

                    stringBuilder.Append(new string(' ', 20));
                    for (var i = 0; i < maxFields; i++)
                    {
                        stringBuilder.Append(subfieldDisplays[pos + i] + ", ");
                    }

                    pos += maxFields;
                    stringBuilder.AppendLine();
                    splitLength = splitLength - maxFields;
                }
            }
            else
            {
                stringBuilder.AppendLine("WIFI_LMAC " + ahbPeriphDebugPacket.Source);
                stringBuilder.AppendLine("  " + "systime".PadRight(26) + "0x" + printInfo.LastKnownTimestamp.ToString("x8") + "   systime " + prefix + printInfo.LastKnownTimestamp.GetTimestampInMsecString(1) + ",");
                stringBuilder.AppendLine("  " + "periph_addr".PadRight(26) + "0x" + ahbPeriphDebugPacket.PerAddress.ToString("x8"));
                stringBuilder.AppendLine("  " + "periph_data".PadRight(26) + "0x" + ahbPeriphDebugPacket.Data.ToString("x8") + "   " + indexReg.PadRight(26) + arrow + " 0x" + ahbPeriphDebugPacket.Data.ToString("x8"));
                stringBuilder.AppendLine("  " + "REG_PARSE:  " + GetSubfieldsDisplay(registerName, ahbPeriphDebugPacket.Data, printInfo.Parser));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Looks up the address as given, then with 0x300000 added; if neither is mapped it returns
        /// '[0x&lt;hex&gt;]', e.g. [0x1f00], with index 0.
        /// </summary>
        public string GetRegisterName(uint address, Parsers.IParser parser, out uint index)
        {
            index = 0;
            if (parser.GetPeriphParser().MapAddresToRegister.TryGetValue(address, out var reg))
            {
                index = reg.Index;
                return reg.Name;
            }

            if (parser.GetPeriphParser().MapAddresToRegister.TryGetValue(address + 0x300000, out reg))
            {
                index = reg.Index;
                return reg.Name;
            }

            return "[0x" + address.ToString("x") + "]";
        }

        /// <summary>
        /// Concatenates GetDisplay(val, true) for every subfield mapped to regName; an unmapped
        /// name gives the empty string.
        /// </summary>
        public string GetSubfieldsDisplay(string regName, uint val, Parsers.IParser parser)
        {
            System.Collections.Generic.List<PeriphRegSubfield> subsList;
            var stringBuilder = new StringBuilder();
            if (parser.GetPeriphParser().MapNameToSubfields.TryGetValue(regName, out subsList))
            {
                foreach (var sub in subsList)
                {
                    stringBuilder.Append(sub.GetDisplay(val, true));
                }
            }

            return stringBuilder.ToString();
        }
    }
}
