/*
 * Decodes host/target debug events in two parts. The event structure from "HostTargetDebugParser"
 * maps data words to fields, the same way as the other uSniffer packets. Separately, when at least
 * two data words are present, DataArray[0] is read as a register word address and DataArray[1] as
 * that register's value. The peripheral parser then supplies the register name and its subfield
 * breakdown, which are added as extra fields.
 */
using System;
using System.Collections.Generic;
using LdbgParser.Packets.Attributes;
using LdbgParser.Parsers;
using LdbgParser.Printers;
using Types.Extensions.String;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    [PacketData(Name = "Host\\Target")]
    class HostTargetDebugPacket : WifiUsnifferDebugPacket
    {
        /// <summary>
        /// Set to the subfield list that the peripheral parser holds for the accessed register's
        /// name.
        /// </summary>
        public List<PeriphRegSubfield> SubFields;

        public HostTargetDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new WifiUsnifferPrinter();
            PacketType = "HostTargetDebugParser";
            SourceName = "WIFI_HOST_TARGET";

            debugPacketInfo.Parser.AddParser(PacketType, debugPacketInfo.Config);
            debugPacketInfo.Parser.GetUSnifferParser(PacketType).MapEventIdToStructure.TryGetValue(this.EventId, out var structure);
            // The peripheral parser is registered here so that the GetPeriphParser calls below can
            // use it.
            debugPacketInfo.Parser.AddParser("PeriphDebugParser", debugPacketInfo.Config);


            if (structure != null)
            {
                var fieldArr = structure.Fields.ToArray();

                if (HasTimestamp)
                {
                    // if first filed is systime
                    if (fieldArr[0].Name.Equals("systime"))
                    {
                        // All apart systime create a generic field in order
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
                        // This return also skips the register decoding below and the EventName
                        // assignment at the end.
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
            // add sub filed of the relevant Periph read/write as Generic/regular fields
            if (DataArray.Length >= 2)
            {
                // The word address is turned into a byte address, for example 0x100 becomes 0x400.
                var addr = DataArray[0] << 2;
                var name = debugPacketInfo.Parser.GetPeriphParser().GetRegisterName(addr, out var _);
                debugPacketInfo.Parser.GetPeriphParser().MapNameToSubfields.TryGetValue(name, out SubFields);
                // The whole register value is added first, formatted with "X8" as eight hex
                // digits.
                Fields.Add(new GenericField(name, DataArray[1], Timestamp, "X8"));
                // parse the fields and add them
                var fieldsArr = debugPacketInfo.Parser.GetPeriphParser().GetSubFieldsDisplays(name, DataArray[1], true);
                foreach (var field in fieldsArr)
                {
                    // A display entry such as "NAME 0x1F," loses its trailing comma and splits on
                    // spaces into name and value; the value's hex prefix is then removed.
                    var nameAndValue = field.TrimEnd(',').Split(' ');
                    // If the arr legth < 2 then the filed isn't singular type (prefix, logical etc.)
                    if (nameAndValue.Length >= 2)
                    {
                        Fields.Add(new GenericField(nameAndValue[0], nameAndValue[1].RemoveHexPrefix(), Timestamp));
                    }
                }
            }

            if (structure != null)
            {
                // The event is named last, so it only happens when the field mapping above did not
                // return early.
                EventName = structure.Name + GetLdbgPrintName();
            }
        }
    }
}
