/*
 * Builds an MFUART logger packet whose first data dword is a format word. The MFUART logger parser
 * derives the parameter count from that word. Each following dword, up to that count, becomes a
 * hex field named param1, param2 and so on.
 */
using System.Linq;
using LdbgParser.Parsers;
using LdbgParser.Printers;
using LdbgParser.Packets.Attributes;
using Newtonsoft.Json;

namespace LdbgParser.Packets.Mfuart.MfuartPackets
{
    [PacketData(Name = "MFUART LOG")]
    internal class MfuartLoggerDebugPacket : DebugPacket, IMfuartDebugPacket
    {
        [JsonIgnore]
        public string PacketType = "MfuartLoggerDebugParser";
        public MfuartLoggerDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new MfuartLogPrinter();
            SourceName = "MFUART";
            EventName = "LOG";
            debugPacketInfo.Parser.AddParser("MfuartLoggerDebugParser", debugPacketInfo.Config);
            SetFields((MfuartParser)debugPacketInfo.Parser);

        }

        private void SetFields(MfuartParser parser)
        {
            // first DWord contains MFU_FMT
            var mfuFmtDword = DataArray[0];
            // take log parmater count from MFU_FMT
            var paramCount = parser.GetMfuartLoggerParser().GetParamNum(mfuFmtDword);
            // Take stops at the dwords actually present, so a count of 4 with only 2 following
            // dwords yields just param1 and param2.
            var restParamArray = DataArray.Skip(1).Take((int) paramCount).ToArray();
            for (var i = 1; i <= restParamArray.Length; i++)
            {
                Fields.Add(new GenericField($"param{i}", restParamArray[i - 1], 0, "x8"));
            }
        }
    }
}
