/*
 * Builds a signal-analyzer sync packet: it names the packet from the analyzer index, then turns
 * each of the first eight data dwords (five for index 5) into a field using the signal-analyzer
 * names map.
 */
using LdbgParser.Packets.Attributes;
using LdbgParser.Printers;
using Newtonsoft.Json;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    [PacketData(Name = "Signal analyzer")]
    internal class SignalAnalyzerSyncDebugPacket : WifiDebugPacket
    {
        [JsonIgnore] public readonly uint Index;

        internal SignalAnalyzerSyncDebugPacket(DebugPacketInfo debugPacketInfo, uint analyzerIndex) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new SignalAnalyzerSyncDebugPacketPrinter();
            debugPacketInfo.Parser.AddParser("SignalAnalyzerNamesMap", debugPacketInfo.Config);

            Index = analyzerIndex;
            // Every index except 1 gets its number appended, so index 5 reads "WIFI_ANALYZER5",
            // unlike the RDBG name the compressed packet uses.
            SourceName = Index == 1 ? "WIFI_ANALYZER" : $@"WIFI_ANALYZER{Index}";
            EventName = "ANALYZER_SYNC" + GetLdbgPrintName();

            if (ValidSample)
            {
                if (DataArray.Length < 8)
                {
                    // Fewer than eight dwords marks the sample invalid, yet fields are still built
                    // for the dwords that are present.
                    ValidSample = false;
                }

                int numberOfSignals = Index != 5 ? 8 : 5;

                for (uint i = 0; i < numberOfSignals && i < DataArray.Length; i++)
                {
                    GenericField field = new GenericField(this, i, Timestamp, DataArray[i], debugPacketInfo.Parser.GetSignalAnalyzerNamesMap());
                    Fields.Add(field);
                }
            }
        }
    }
}
