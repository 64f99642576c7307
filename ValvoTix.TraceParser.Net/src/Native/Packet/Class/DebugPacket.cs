/*
 * Plain data holders that DebugPacketExtractor fills from native structs. A DebugPacket holds one
 * DebugPacketHeader and a list of DebugPacketField, and each field holds its subfields. Setters
 * are internal, so only this assembly populates them, and callers read them through the
 * interfaces.
 */
using System.Collections.Generic;
using ValvoTix.TraceParser.Net.Api.Packet.DebugPackets;
using ValvoTix.TraceParser.Net.Imp.Native.Packet.Enums;

namespace ValvoTix.TraceParser.Net.Imp.Native.Packet.Class
{
    public class DebugPacketHeader : IDebugPacketHeader
    {
        public uint SignatureId { get; internal set; }        
        public uint InitiatorId { get; internal set; }        
        public uint EventId { get; internal set; }        
        public bool HasTimestamp { get; internal set; }        
        public uint Timestamp { get; internal set; }        
        public RawModeTypesEnum RawMode { get; internal set; }
    }  

    class DebugPacketField : IDebugPacketField
    {
        public uint Value { get; internal set; }
        public bool IsValid { get; internal set; }
        /// <summary>
        /// The extractor assigns an empty list here and then adds subfields to that same list, so
        /// the field is only complete once extraction of it finishes.
        /// </summary>
        public IEnumerable<IDebugPacketSubField> SubFields { get; internal set; }
        public string Name { get; internal set; }
    }

    class DebugPacket : IDebugPacket
    {
        public bool IsValid { get; internal set; }
        public string Name { get; internal set; }
        public string SourceName { get; internal set; }
        public IDebugPacketHeader Header { get; internal set; }
        /// <summary>
        /// Assigned the same way as SubFields: the list is attached first and then filled field by
        /// field.
        /// </summary>
        public IEnumerable<IDebugPacketField> Fields { get; internal set; }
    }
}
