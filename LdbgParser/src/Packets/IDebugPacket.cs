/*
 * Shared contract for every decoded packet. It covers identity (index, source, event, signature,
 * initiator, event ID), timing, the raw data words, parsed fields and the string builder that
 * formats the packet.
 */
using System.Collections.Generic;
using LdbgParser.Printers;

namespace LdbgParser.Packets
{
    public interface IDebugPacket
    {
        public uint PacketIndex { get; set; }

        public string? SourceName { get; set; }

        public string? EventName { get; set; }

        public uint Timestamp { get; set; }

        public IDebugPacketStringBuilder? DebugpacketStringbuilder { get; }

        public List<GenericField> Fields { get; }

        public uint Signature { get; set; }

        public uint InitiatorId { get; set; }

        public uint EventId { get; set; }

        public bool HasTimestamp { get; set; }

        /// <summary>
        /// False marks a sample to skip, as the auxiliary constructors set for padded data.
        /// </summary>
        public bool ValidSample { get; }

        public uint? TraceArbiterTimestamp { get; }

        public uint[]? DataArray { get; }

        void SetFieldsTimeStamp(uint timeStamp);
    }
}
