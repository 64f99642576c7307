/*
 * Decodes a UMAC uSniffer event by looking up its event id in the UMAC uSniffer structure table
 * and turning the data dwords into named fields. The base constructor runs first but builds no
 * fields here, because it handles only initiator 5 and the factory builds this class for initiator
 * 0.
 */
using LdbgParser.Packets.Attributes;
using LdbgParser.Parsers;
using LdbgParser.Printers;
using System;
using System.Linq;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    [PacketData(Name = "UMAC uSniffer")]
    internal class UmacUsnifferDebugPacket : WifiUsnifferDebugPacket
    {
        private const uint UsnifferEvtThreadxMux = 0x80;

        public UmacUsnifferDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new WifiUsnifferPrinter();
            PacketType = "UmacUsnifferDebugParser";
            SourceName = "WIFI_UMAC";
            // Registers the table under "UmacUsnifferDebugParser"; PacketType has already replaced
            // the base default before this call.
            debugPacketInfo.Parser.AddParser(PacketType, debugPacketInfo.Config);

            // Event 0x80 wraps another event: the real event id and timestamp are read from raw
            // dwords 1 and 2, and the first data dword is dropped.
            if (EventId == UsnifferEvtThreadxMux)
            {
                EventId = debugPacketInfo.RawDebugPacket[1];
                Timestamp = debugPacketInfo.RawDebugPacket[2];
                DataArray = DataArray.Skip(1).ToArray();
            }
            // An event id missing from the table leaves the packet without fields.
            debugPacketInfo.Parser.GetUSnifferParser(PacketType).MapEventIdToStructure.TryGetValue(EventId, out USnifferEventStructure structureEvent);

            if (structureEvent != null)
            {
                EventName = structureEvent.Name + GetLdbgPrintName();
                USnifferField[] eventFields = structureEvent.Fields.ToArray();

                if (HasTimestamp)
                {
                    // Field 0 ("systime") is skipped, so data dword i-1 maps to field i. For
                    // example, four fields and five dwords build three fields and ignore two
                    // dwords.
                    if (eventFields[0].Name.Equals("systime"))
                    {
                        int arrayLength = Math.Min(eventFields.Length, DataArray.Length + 1);
                        for (int i = 1; i < arrayLength; i++)
                        {
                            GenericField field = new GenericField(eventFields[i].Name, Timestamp, DataArray[i - 1], eventFields[i], debugPacketInfo.Config.DevtracePath);
                            Fields.Add(field);
                        }
                    }
                    else
                    {
                        // More dwords than structure fields means the packet does not fit the
                        // structure, and it keeps no fields.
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
                else
                {
                    // Without a timestamp, a "systime" first field is not skipped here, unlike in
                    // the LARC base class.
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
        }
    }
}
