using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using ValvoTix.TraceParser.Net.Api.Packet.DebugPackets;

namespace ValvoTix.TraceParser.Net.Imp.Formatter.EventDictionary
{
    /// <summary>
    /// Turns each packet that passes the filters into one flat dictionary: the output name, the
    /// packet's name, source and header values, then one entry per field and one
    /// "field.subfield" entry per subfield (its display text when it has one, else its value).
    /// </summary>
    internal class EventDictionaryFormatter
    {
        /// <summary>
        /// May be null. A null or empty name list keeps everything.
        /// </summary>
        private readonly Filters m_Filters;

        internal EventDictionaryFormatter(Filters filters)
        {
            m_Filters = filters;
        }

        internal IEnumerable<IDictionary<string, JsonValue>> FormatDebugPackets(IEnumerable<IDebugPackets> debugPackets)
        {
            // Packets from all output names are flattened into one list, each tagged with the name
            // it came from. ToList formats everything now rather than when the result is
            // enumerated.
            return debugPackets.SelectMany(packets => packets.Packets
                                                             .Where(packet => Keeps(m_Filters?.PacketNames, packet.Name))
                                                             .Select(packet => FormatDebugPacket(packets.Name, packet)))
                               .ToList();
        }

        private IDictionary<string, JsonValue> FormatDebugPacket(string fileName, IDebugPacket packet)
        {
            var header = packet.Header;
            var eventDictionary = new Dictionary<string, JsonValue>
            {
                ["File"] = JsonValue.Create(fileName),
                ["Name"] = JsonValue.Create(packet.Name),
                ["Source"] = JsonValue.Create(packet.SourceName),
                ["IsValid"] = JsonValue.Create(packet.IsValid),
                ["SignatureId"] = JsonValue.Create(header.SignatureId),
                ["InitiatorId"] = JsonValue.Create(header.InitiatorId),
                ["EventId"] = JsonValue.Create(header.EventId)
            };

            // The Timestamp key is present only when the header has one.
            if (header.HasTimestamp)
            {
                eventDictionary["Timestamp"] = JsonValue.Create(header.Timestamp);
            }

            foreach (var field in packet.Fields.Where(field => Keeps(m_Filters?.FieldNames, field.Name)))
            {
                // Fields share the key space with the fixed keys, so a field named "Name" or
                // "EventId" replaces that entry. A later field with the same name overwrites an
                // earlier one.
                eventDictionary[field.Name] = JsonValue.Create(field.Value);
                foreach (var subField in field.SubFields)
                {
                    // Subfields of every kept field are included; the field filter is not applied
                    // to subfield names.
                    eventDictionary[field.Name + "." + subField.Name] = string.IsNullOrEmpty(subField.DisplayValue)
                        ? JsonValue.Create(subField.Value)
                        : JsonValue.Create(subField.DisplayValue);
                }
            }

            return eventDictionary;
        }

        /// <summary>
        /// Matching uses the collection's own Contains, so case sensitivity depends on the
        /// collection passed in.
        /// </summary>
        private static bool Keeps(ICollection<string> names, string name) => names == null || names.Count == 0 || names.Contains(name);
    }
}
