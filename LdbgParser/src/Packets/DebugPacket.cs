/*
 * Decodes one raw debug packet, a uint array whose first word is a bit-packed header, into
 * signature, initiator, event, an optional timestamp and a payload array sized from the header.
 * The constructor validates the raw words first; on failure it returns after creating the empty
 * field list, leaving header-derived members at their defaults and DataArray null. The extension
 * class splits the header with fixed masks: bits 31–20 signature, 19–16 initiator, 15–8 event, bit
 * 7 timestamp flag, bits 6–0 size. When the raw array holds fewer words than the header claims,
 * the missing payload words are filled with the padding constant and WasDataPadded is set.
 */
using System.Collections.Generic;
using System.Linq;
using LdbgParser.Printers;
using Newtonsoft.Json;

namespace LdbgParser.Packets
{
    abstract class DebugPacket : IDebugPacket
    {
        internal const uint DataPaddingValue = 0xDEADC0DE;
        private readonly uint m_header;
        /// <summary>
        /// Set once any payload word had to be padded because the raw array ran out of words.
        /// </summary>
        protected bool WasDataPadded;

        public uint PacketIndex { get; set; } //packet index
        public string SourceName { get; set; }

        public string EventName { get; set; }

        public uint Timestamp { get; set; }

        [JsonIgnore]
        public IDebugPacketStringBuilder DebugpacketStringbuilder { get; set; }

        [JsonProperty(Order = 1)]
        public List<GenericField> Fields { get; }

        [JsonIgnore]
        public uint Signature { get; set; }

        [JsonIgnore]
        public uint InitiatorId { get; set; }

        [JsonIgnore]
        public uint EventId { get; set; }

        [JsonIgnore]
        public bool HasTimestamp { get; set; }

        [JsonIgnore]
        public bool ValidSample { get; set; }

        [JsonIgnore]
        public uint? TraceArbiterTimestamp { get; }

        [JsonIgnore]
        public uint[] DataArray { get; set; }

        protected DebugPacket(DebugPacketInfo debugPacketInfo)
        {
            PacketIndex = debugPacketInfo.PIndex;
            // Created before the validity check, so Fields is an empty list rather than null for
            // rejected packets.
            Fields = new List<GenericField>();

            ValidSample = IsSampleValid(debugPacketInfo.RawDebugPacket, debugPacketInfo.Config.IsUmacWaActive);
            if (!ValidSample)
            {
                return;
            }

            m_header = debugPacketInfo.RawDebugPacket[0];
            Signature = m_header.GetSignature();
            InitiatorId = m_header.GetInitiatorId();
            EventId = m_header.GetEventId();
            HasTimestamp = m_header.HasTimestamp();
            if (HasTimestamp)
            {
                Timestamp = debugPacketInfo.RawDebugPacket[1];
            }
            // The payload length leaves out the timestamp word, e.g. a header with size field 5
            // and the timestamp bit set gives 4 payload words.
            DataArray = new uint[m_header.GetSize()]; //real packet length. GetSize() is actually "total numbers of bytes in this packet"
            // The payload starts after the header word and, if present, the timestamp word.
            var idx = HasTimestamp ? 2 : 1;
            for (var i = 0; i < m_header.GetSize(); i++)
                if (idx < debugPacketInfo.RawDebugPacket.Length)//check if the current packet given to us had all the data to read from
                    DataArray[i] = debugPacketInfo.RawDebugPacket[idx++];
                else
                {
                    DataArray[i] = DataPaddingValue;
                    WasDataPadded = true;
                }

            // Reads the raw array's last word whatever the payload consumed, so with the arbiter
            // on that word can also appear as the last payload word.
            if (debugPacketInfo.IsSupportTraceArbiter)
            {
                //for now trace arbiter only hold timestamp, last uint in packet is the timestamp!
                TraceArbiterTimestamp = debugPacketInfo.RawDebugPacket.Last();
            }
        }

        /// <summary>
        /// Rejects a null array; with the UMAC workaround on, an array shorter than the raw size
        /// field plus the header word (size field 3 needs at least 4 words); and a timestamped
        /// header with no second word to hold the timestamp.
        /// </summary>
        private bool IsSampleValid(uint[] rawDebugPacket, bool isUmacWaActive)
        {
            if (rawDebugPacket == null)
                return false;

            if ((rawDebugPacket.Length < (rawDebugPacket[0].GetSize(withTimestamp: true) + 1)) & isUmacWaActive)
                return false;

            if ((rawDebugPacket.Length < 2) && rawDebugPacket[0].HasTimestamp())
                return false;

            return true;
        }

        /// <summary>
        /// Overwrites the timestamp of each field currently in Fields; fields added later keep
        /// their own value.
        /// </summary>
        public void SetFieldsTimeStamp(uint timeStamp)
        {
            foreach (var field in Fields)
            {
                field.Timestamp = timeStamp;
            }
        }
    }

    static class DebugPacketExtensions
    {
        private const uint SignatureMsk = 0xFFF00000;
        private const int SignatureShift = 20;
        private const uint InitiatorIdMsk = 0x000F0000;
        private const int InitiatorIdShift = 16;
        private const uint EventIdMsk = 0x0000FF00;
        private const int EventIdShift = 8;
        private const uint TimestampPresentMsk = 0x00000080;
        private const int TimestampPresentShift = 7;
        private const uint SizeMsk = 0x0000007F;
        private const int SizeShift = 0;

        internal static uint GetSignature(this uint header)
        {
            return GetValueFromHeader(header, SignatureMsk, SignatureShift);
        }
        internal static uint GetInitiatorId(this uint header)
        {
            return GetValueFromHeader(header, InitiatorIdMsk, InitiatorIdShift);
        }

        internal static uint GetEventId(this uint header)
        {
            return GetValueFromHeader(header, EventIdMsk, EventIdShift);
        }
        internal static bool HasTimestamp(this uint header)
        {
            return GetValueFromHeader(header, TimestampPresentMsk, TimestampPresentShift) == 1;
        }
        /// <summary>
        /// Subtracts one for the timestamp word when the timestamp bit is set, unless withTimestamp
        /// asks for the raw field; results that would fall to zero or below return 0, so a size
        /// field 1 with the timestamp bit set gives 0.
        /// </summary>
        internal static uint GetSize(this uint header, bool withTimestamp = false)
        {
            var withTimestampInt = (header.HasTimestamp() && !withTimestamp) ? 1 : 0;
            var size = GetValueFromHeader(header, SizeMsk, SizeShift);
            return size > (uint)withTimestampInt ? size - (uint)withTimestampInt : 0u;
        }
        /// <summary>
        /// Masks before shifting, so each header field comes back right-aligned as a plain number.
        /// </summary>
        private static uint GetValueFromHeader(this uint val, uint mask, int shift)
        {
            return (val & mask) >> shift;
        }
    }
}
