/*
 * Builds the auxiliary R-side peripheral packet. Unless the data was padded, it installs the
 * periph printer, registers the AuxR and periph parsers and looks up the layout for EventId. With
 * a layout, it derives CrfSource from the incoming Signature before overwriting it with 3818. It
 * reads a timestamp from the second word when the first word's signature says one is present, then
 * converts each data word into a GenericField. Value comes from secondData, Address from the
 * address sub-field, and eventID sub-fields containing WR or RD extend EventName.
 */
using System;
using System.Linq;
using LdbgParser.Packets.Attributes;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets.Defs;
using LdbgParser.Parsers;
using LdbgParser.Printers;

namespace LdbgParser.Packets.Auxiliary.AuxiliaryPackets
{
    [PacketData(Name = "AUX R PERIPH")]
    internal class AuxiliaryRUsnifferDebugPacket : AuxiliaryUsnifferDebugPacketBase
    {
        public AuxiliaryRUsnifferDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            if (WasDataPadded)
            {
                ValidSample = false;
                return;
            }
            DebugpacketStringbuilder = new AuxiliaryUsnifferPrinter();
            debugPacketInfo.Parser.AddParser("AuxRDebugParser", debugPacketInfo.Config);
            debugPacketInfo.Parser.AddParser("AuxPeriphParser", debugPacketInfo.Config);

            USnifferEventStructure eventIdToStructure;
            debugPacketInfo.Parser.GetUSnifferParser("AuxRDebugParser").MapEventIdToStructure.TryGetValue(EventId, out eventIdToStructure);
            if (eventIdToStructure != null)
            {
                // Signatures 3820 (0xEEC) and 3819 (0xEEB), the two the list generator accepts, map
                // to CrfMaster and CrfSlave; any other signature leaves CrfSource null. Must run
                // before the signature is overwritten below.
                var source = 3820 - Signature;
                // Signature is unsigned, so this subtraction is unsigned and only results 0 and 1
                // match an enum member.
                if (Enum.IsDefined(typeof(AuxCrfSource), source))
                {
                    CrfSource = Enum.GetName(typeof(AuxCrfSource), source)!.ToUpper();
                }

                Signature = 3818;
                EventName = eventIdToStructure.Name;
                var fields = eventIdToStructure.Fields.ToArray();
                // Only the first word's signature decides. The timestamp is set before the loop,
                // so every field built below carries it.
                if (DataArray[0].GetSignature().HasTimestamp())
                {
                    HasTimestamp = true;
                    Timestamp = DataArray[1];
                }

                // As in the other auxiliary packets, fields[i] is read for each word, so the
                // layout needs at least DataArray.Length fields.
                for (int i = 0; i < DataArray.Length; i++)
                {
                    var genericField = new GenericField(fields[i].Name, Timestamp, DataArray[i], fields[i], debugPacketInfo.Config.DevtracePath);
                    if (genericField.Name == "secondData")
                    {
                        // Hex first, so "10" gives 16; decimal is the fallback, and Value stays
                        // unchanged if both parses fail.
                        if (uint.TryParse(genericField.Value, System.Globalization.NumberStyles.HexNumber, null, out var value))
                        {
                            Value = value;
                        }
                        else if (uint.TryParse(genericField.Value, System.Globalization.NumberStyles.Number, null, out value))
                        {
                            Value = value;
                        }
                    }
                    foreach (var subField in genericField.SubFields)
                    {
                        if (subField.Name == "eventID")
                        {
                            // This is a substring match ignoring case, so any eventID text
                            // containing "wr" or "rd" qualifies. Example: "aux_wr" turns EventName
                            // "X" into "X_AUX_WR". Every qualifying sub-field appends again.
                            if (subField.StringValue.IndexOf("WR", StringComparison.InvariantCultureIgnoreCase) > -1 ||
                                subField.StringValue.IndexOf("RD", StringComparison.InvariantCultureIgnoreCase) > -1)
                            {
                                EventName += "_" + subField.StringValue.ToUpperInvariant();
                            }
                        }
                        // First sub-field whose text parses as an AuxMasterIds name or number
                        // wins; later ones are ignored.
                        if (Enum.TryParse(subField.StringValue, true, out AuxMasterIds _) && SourceName == null)
                        {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
                            SourceName = subField.StringValue;
#pragma warning restore IDE0059 // Unnecessary assignment of a value
                        }

                        if (subField.Name == "address")
                        {
                            // Unlike the I-side packet, the source bit is not decoded here;
                            // CrfSource comes only from the signature above.
                            Address = AuxiliaryBaseAddressDefs.AuxiliaryBaseAddress | ((uint)subField.Value & AuxiliaryBaseAddressDefs.AuxiliaryAddressMask);
                        }
                    }
                    Fields.Add(genericField);
                }

                // This fallback sits inside the layout branch, so an unknown EventId leaves
                // SourceName untouched.
                if (string.IsNullOrEmpty(SourceName))
                {
                    SourceName = AuxMasterIds.NotDefined.ToString().ToUpper();
                }
            }
        }
    }
}
