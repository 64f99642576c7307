/*
 * Decodes RXFC debug events. The structure for EventId comes from the parser registered as
 * "RxfcDebugParser"; when found, it names the event and the data words fill its fields in order. A
 * timestamped packet whose first field is "systime" skips that field, so word i-1 fills field i.
 */
using System;
using System.Linq;
using LdbgParser.Packets.Attributes;
using LdbgParser.Parsers;
using LdbgParser.Printers;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    [PacketData(Name="RXFC debug")]
    class RxfcDebugPacket : WifiUsnifferDebugPacket
    {
        public RxfcDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new WifiUsnifferPrinter();
            PacketType = "RxfcDebugParser";
            SourceName = "WIFI_RXFC";

            // AddParser is called before GetUSnifferParser looks the parser up under the same
            // PacketType name.
            debugPacketInfo.Parser.AddParser(PacketType, debugPacketInfo.Config);
            debugPacketInfo.Parser.GetUSnifferParser(PacketType).MapEventIdToStructure.TryGetValue(this.EventId, out var structure);

            // Unknown event ids leave EventName and Fields as the base constructor set them.
            if (structure != null)
            {
                EventName = structure.Name + GetLdbgPrintName();
                var fieldArr = structure.Fields.ToArray();

                if (HasTimestamp)
                {
                    if (fieldArr[0].Name.Equals("systime"))
                    {
                        // Example: 5 fields including systime and 2 data words give min(5, 3) = 3,
                        // so fields 1 and 2 take words 0 and 1.
                        var minLen = Math.Min(fieldArr.Length, DataArray.Length + 1);
                        for (var i = 1; i < minLen; i++)
                        {
                            var field = new GenericField(fieldArr[i].Name, Timestamp, DataArray[i - 1], fieldArr[i],
                                                         debugPacketInfo.Config.DevtracePath);
                            Fields.Add(field);
                        }
                    }
                    else
                    {
                        // With more data words than fields, no fields are added; with fewer, only
                        // the first DataArray.Length fields are filled.
                        if (DataArray.Length > fieldArr.Length)
                        {
                            // danger!
                            return;
                        }

                        for (var i = 0; i < DataArray.Length; i++)
                        {
                            var field = new GenericField(fieldArr[i].Name, Timestamp, DataArray[i], fieldArr[i],
                                                         debugPacketInfo.Config.DevtracePath);
                            Fields.Add(field);
                        }
                    }
                }
                else
                {
                    if (DataArray.Length > fieldArr.Length)
                    {
                        // danger!
                        return;
                    }

                    for (var i = 0; i < DataArray.Length; i++)
                    {
                        var field = new GenericField(fieldArr[i].Name, Timestamp, DataArray[i], fieldArr[i],
                                                     debugPacketInfo.Config.DevtracePath);
                        Fields.Add(field);
                    }
                }
            }
        }
    }
}
