/*
 * Builds an auxiliary I-side peripheral packet from the raw data words the base packet holds.
 * Padded data marks the sample invalid and stops construction. Otherwise it registers the AuxI and
 * periph parsers, looks up the event layout for EventId, and turns each data word into a
 * GenericField. Along the way it takes Value from the periph_data field, SourceName from the first
 * sub-field naming a master ID, and Address and CrfSource from the address sub-field. SourceName
 * falls back to "NOTDEFINED" whether or not a layout was found.
 */
using System;
using System.Linq;

using LdbgParser.Packets.Attributes;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets.Defs;
using LdbgParser.Parsers;
using LdbgParser.Printers;

namespace LdbgParser.Packets.Auxiliary.AuxiliaryPackets
{
    [PacketData(Name = "AUX I PERIPH")]
    internal class AuxiliaryIUsnifferDebugPacket : AuxiliaryUsnifferDebugPacketBase
    {
        public AuxiliaryIUsnifferDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            if (WasDataPadded)
            {
                ValidSample = false;
                return;
            }
            debugPacketInfo.Parser.AddParser("AuxIDebugParser", debugPacketInfo.Config);
            debugPacketInfo.Parser.AddParser("AuxPeriphParser", debugPacketInfo.Config);

            USnifferEventStructure eventIdToStructure;
            // An EventId without a layout leaves eventIdToStructure null, so no fields are built
            // and only the SourceName fallback below runs.
            debugPacketInfo.Parser.GetUSnifferParser("AuxIDebugParser").MapEventIdToStructure.TryGetValue(EventId, out eventIdToStructure);
            if (eventIdToStructure != null)
            {
                EventName = eventIdToStructure.Name;
                var fields = eventIdToStructure.Fields.ToArray();
                // fields[i] is read for every data word, so the layout must have at least as many
                // fields as DataArray has words.
                for (var i = 0; i < DataArray!.Length; i++)
                {
                    var genericField = new GenericField(fields[i].Name, Timestamp, DataArray[i], fields[i], debugPacketInfo.Config.DevtracePath);
                    if (genericField.Name == "periph_data")
                    {
                        // Hex is tried first, so "10" gives 16, not 10; decimal is reached only
                        // for strings hex rejects. If both fail, Value stays as it was (0 on a
                        // fresh packet).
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
                        // Enum.TryParse matches member names case-insensitively and also any
                        // numeric string, so "lmac1" or "7" both pass; only the first match sets
                        // SourceName.
                        if (Enum.TryParse(subField.StringValue, true, out AuxMasterIds _) && SourceName == null)
                        {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
                            SourceName = subField.StringValue;
#pragma warning restore IDE0059 // Unnecessary assignment of a value
                        }

                        if (subField.Name == "address")
                        {
                            // Example: sub-field 0x21234 gives Address 0xA20000 | 0x01234 =
                            // 0xA21234, and source (0x21234 & 0x20000) >> 17 = 1, giving CrfSource
                            // "CRFSLAVE". A one-bit source is always 0 or 1, both defined.
                            Address = AuxiliaryBaseAddressDefs.AuxiliaryBaseAddress | ((uint)subField.Value & AuxiliaryBaseAddressDefs.AuxiliaryAddressMask);
                            var source = ((uint)subField.Value & AuxiliaryBaseAddressDefs.AuxiliarySourceMask) >> (int)AuxiliaryBaseAddressDefs.AuxiliarySourcePos;
                            if (Enum.IsDefined(typeof(AuxCrfSource), source))
                            {
                                CrfSource = Enum.GetName(typeof(AuxCrfSource), source)!.ToUpper();
                            }
                        }
                    }
                    Fields.Add(genericField);
                }
            }
            if (string.IsNullOrEmpty(SourceName))
            {
                SourceName = AuxMasterIds.NotDefined.ToString().ToUpper();
            }
        }
    }
}
