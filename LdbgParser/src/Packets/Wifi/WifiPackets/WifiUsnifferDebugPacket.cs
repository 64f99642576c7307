/*
 * Decodes an LMAC uSniffer event from the LARC initiator by looking up its event id in the
 * structure table registered as "UsnifferDebugParser" and mapping the data dwords to named fields.
 * Only initiator 5 is handled; for any other initiator, such as the UMAC subclass's, this
 * constructor only sets the printer. How fields are mapped depends on whether the packet has its
 * own timestamp and whether the structure's first field is "systime".
 */
using LdbgParser.Packets.Attributes;
using LdbgParser.Parsers;
using LdbgParser.Printers;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    [PacketData(Name = "LMAC uSniffer")]
    internal class WifiUsnifferDebugPacket : WifiDebugPacket
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the LARC logic below always uses
        /// this default; a subclass can change it only after this constructor returns.
        /// </summary>
        [JsonIgnore] 
        public string PacketType = "UsnifferDebugParser";
        public WifiUsnifferDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new WifiUsnifferPrinter();
            if (InitiatorId == 5) // LARC
            {
                SourceName = "WIFI_LARC";
                debugPacketInfo.Parser.AddParser(PacketType, debugPacketInfo.Config);
                // An event id missing from the table leaves the packet without fields.
                debugPacketInfo.Parser.GetUSnifferParser(PacketType).MapEventIdToStructure.TryGetValue(EventId, out USnifferEventStructure structureEvent);
                if (structureEvent != null)
                {
                    EventName = structureEvent.Name + GetLdbgPrintName();
                    USnifferField[] eventFields = structureEvent.Fields.ToArray();

                    if (HasTimestamp)
                    {
                        // Field 0 is skipped, so dword i-1 maps to field i; dwords beyond the
                        // structure are ignored rather than causing the packet to be rejected.
                        if (eventFields[0].Name.Equals("systime"))   // Has both timestamp AND systime
                        {
                            int arrayLength = Math.Min(eventFields.Length, DataArray.Length + 1);
                            for (int i = 1; i < arrayLength; i++)
                            {
                                GenericField field = new GenericField(eventFields[i].Name, Timestamp, DataArray[i - 1], eventFields[i], debugPacketInfo.Config.DevtracePath);
                                Fields.Add(field);
                            }
                        }
                        else // Has timestamp but NO systime field
                        {
                            // More dwords than fields means the packet does not fit the structure,
                            // and it keeps no fields.
                            if (DataArray.Length > eventFields.Length)
                            {
                                return;
                            }
                            for (int i = 0; i < DataArray.Length; i++)
                            {
                                GenericField field = new GenericField(eventFields[i].Name, Timestamp, DataArray[i], eventFields[i], debugPacketInfo.Config.DevtracePath);
                                Fields.Add(field);
                            }
                        }
                    }
                    else // NO standalone timestamp
                    {
                        // In this branch the count check applies to the systime case as well,
                        // which the timestamped branch does not do.
                        if (DataArray.Length > eventFields.Length)
                        {
                            return;
                        }
                        if (eventFields[0].Name.Equals("systime"))   // Has systime but NO timestamp
                        {
                            int arrayLength = Math.Min(eventFields.Length, DataArray.Length + 1);
                            // The packet has no timestamp of its own, so these fields take the
                            // last known timestamp that the list generator passed in.
                            Timestamp = debugPacketInfo.LastKnownTimestamp ;
                            for (int i = 1; i < arrayLength; i++)
                            {
                                GenericField field = new GenericField(eventFields[i].Name, Timestamp, DataArray[i - 1], eventFields[i], debugPacketInfo.Config.DevtracePath);
                                Fields.Add(field);
                            }
                        }
                        else   // Has last known timestamp and NO systime
                        {
                            // Timestamp is not set here; for such packets the list generator later
                            // assigns its last known timestamp and calls SetFieldsTimeStamp with
                            // it.
                            for (int i = 0; i < DataArray.Length; i++)
                            {
                                GenericField field = new GenericField(eventFields[i].Name, Timestamp, DataArray[i], eventFields[i], debugPacketInfo.Config.DevtracePath);
                                Fields.Add(field);
                            }
                        }
                    }                    
                }
            }
        }
    }
}
