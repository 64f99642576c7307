/*
 * Builds the auxiliary R-side NCF packet. Unless the data was padded, it installs the NCF printer,
 * registers the AuxR parser and maps each data word to a GenericField from the layout found by
 * EventId. The event name gets an "NCF_" prefix. It stores the firstData word as hex text in
 * NcfBits. When it sees the timestamp-configuration word pattern, it adopts the following word as
 * the packet Timestamp.
 */
using System.Linq;
using LdbgParser.Packets.Attributes;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets.Defs;
using LdbgParser.Parsers;
using LdbgParser.Printers;

namespace LdbgParser.Packets.Auxiliary.AuxiliaryPackets
{
    [PacketData(Name = "AUX R NCF")]
    internal class AuxiliaryRNcfUsnifferDebugPacket : DebugPacket, IAuxiliaryDebugPacket
    {
        internal string NcfBits { get; }

        public AuxiliaryRNcfUsnifferDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            if (WasDataPadded)
            {
                ValidSample = false;
                return;
            }
            DebugpacketStringbuilder = new AuxiliaryNcfUsnifferPrinter();
            debugPacketInfo.Parser.AddParser("AuxRDebugParser", debugPacketInfo.Config);

            USnifferEventStructure eventIdToStructure;
            debugPacketInfo.Parser.GetUSnifferParser("AuxRDebugParser").MapEventIdToStructure.TryGetValue(EventId, out eventIdToStructure);
            // Only the first matching pattern is used; later occurrences are ignored once this is
            // true.
            var firstRageEventConfInd = false;
            if (eventIdToStructure != null)
            {
                EventName = "NCF_" + eventIdToStructure.Name;
                var fields = eventIdToStructure.Fields.ToArray();
                for (var i = 0; i < DataArray.Length; i++)
                {
                    // Fields are built with the Timestamp current at that moment, so fields up to
                    // and including the pattern word keep the old timestamp and only later fields
                    // get the adopted one.
                    var genericField = new GenericField(fields[i].Name, Timestamp, DataArray[i], fields[i], debugPacketInfo.Config.DevtracePath);

                    // Checks for the following pattern found in auxiliary_rage_init:
                    //   dev_Ue1_Timestamp__aux_mac_debug_r(0x43000000);
                    //   dev_Ue1_SystemTimestampConfigurationRageTrace__aux_mac_debug_r(dev_Ue1_Timestamp__aux_mac_debug_r());
                    if (!firstRageEventConfInd)
                    {
                        var localInitiatorId = DataArray[i].GetInitiatorId();
                        var localEventId = DataArray[i].GetEventId();
                        // The i + 1 bound keeps the read of the next word inside the array when
                        // the pattern word is last.
                        if (localInitiatorId == 11 && localEventId == 96 && DataArray[i].HasTimestamp() && i + 1 < DataArray.Length)
                        {
                            firstRageEventConfInd = true;
                            Timestamp = DataArray[i + 1];
                        }
                    }

                    if (genericField.Name == "firstData")
                    {
                        // Always eight lowercase hex digits after "0x", e.g. word 0x1A gives
                        // "0x0000001a". If the layout has no firstData field, NcfBits is never
                        // assigned.
                        NcfBits = $"0x{DataArray[i]:x8}";
                    }
                    Fields.Add(genericField);
                }
            }
        }
    }
}
