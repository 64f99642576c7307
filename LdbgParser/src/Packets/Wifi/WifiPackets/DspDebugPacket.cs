/*
 * Decodes DSP debug events. It looks up the structure for EventId in the parser registered as
 * "DspDebugParser", names the event from it, and maps the data words onto the structure's fields
 * in order. When the packet is timestamped and the first field is "systime", that field is skipped
 * and word i-1 fills field i.
 */
using System;
using System.Linq;
using LdbgParser.Packets.Attributes;
using LdbgParser.Printers;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    [PacketData(Name="DSP debug")]
    class DspDebugPacket : WifiUsnifferDebugPacket
    {
        public DspDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new WifiUsnifferPrinter();
            PacketType = "DspDebugParser";
            SourceName = "WIFI_DSP";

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
                        // Example: 4 fields including systime and 5 data words give min(4, 6) = 4,
                        // so fields 1 to 3 take words 0 to 2 and the remaining words are not
                        // shown.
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
