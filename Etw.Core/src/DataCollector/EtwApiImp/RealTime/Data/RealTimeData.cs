/*
 * Holds a snapshot of one ETW event for real-time consumers: id, version, name, provider,
 * timestamp, raw payload bytes and parsed payload fields. One constructor copies these from a
 * TraceEvent. The other builds an instance from raw values with a random name and an empty field
 * map. Equality compares id, version, payload bytes by content, provider and time, but not the
 * name or the parsed fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Etw.Core.DataCollector.Extensions;
using Microsoft.Diagnostics.Tracing;

namespace Etw.Core.DataCollector.EtwApiImp.RealTime.Data
{
    [Serializable]
    internal sealed class RealTimeData: IRealTimeData, IEquatable<IRealTimeData>
    {
        /// <summary>
        /// Size of an optional length prefix: a two-byte count at the start of the payload that
        /// GetDataInternal strips when it equals the number of bytes that follow.
        /// </summary>
        private const int MessageHeaderSize = 2;

        public int EventId { get; private set; }
        public int EventVersion { get; private set; }
        public string EventName { get; private set; }
        public Guid ProviderGuid { get; private set; }
        public DateTime SystemTime { get; private set; }
        public byte[] Data { get; private set; }
        public IDictionary<string, object> PayloadsMap { get; private set; }
        
        internal RealTimeData(TraceEvent traceEvent)
        {
            EventId = (int)traceEvent.ID;
            EventVersion = traceEvent.Version;
            EventName = traceEvent.EventName;
            ProviderGuid = traceEvent.ProviderGuid;
            SystemTime = traceEvent.TimeStamp;
            // Inside a constructor both properties are still null here, so both are always filled.
            if (Data == null)
            {
                Data = GetDataInternal(traceEvent);
            }
            if (PayloadsMap == null)
            {
                PayloadsMap = traceEvent.GetPayloads();
            }
        }

        internal RealTimeData(int eventId, int eventVersion, Guid guid, DateTime dateTime, byte[] data)
        {
            EventId = eventId;
            EventVersion = eventVersion;
            // A new GUID string makes each such instance's name unique; names play no part in
            // equality.
            EventName = Guid.NewGuid().ToString();
            ProviderGuid = guid;
            SystemTime = dateTime;
            Data = data;
            // An empty map instead of null, so callers can enumerate it.
            PayloadsMap = ImmutableDictionary<string, object>.Empty;
        }

        public override bool Equals(object data)
        {
            if (ReferenceEquals(data, null))
            {
                return false;
            }
            if (ReferenceEquals(this, data))
            {
                return true;
            }
            // Requires the exact runtime type; since the class is sealed, only another
            // RealTimeData passes this check.
            if (data.GetType() != GetType())
            {
                return false;
            }
            return Equals((IRealTimeData)data);
        }

        public bool Equals(IRealTimeData realTimeData)
        {
            if (ReferenceEquals(realTimeData, null))
            {
                return false;
            }
            if (ReferenceEquals(this, realTimeData))
            {
                return true;
            }
            // Data is compared element by element, so two separate arrays with the same bytes
            // count as equal.
            return EventId == realTimeData.EventId &&
                   EventVersion == realTimeData.EventVersion &&
                   Data.SequenceEqual(realTimeData.Data) &&
                   ProviderGuid.Equals(realTimeData.ProviderGuid) &&
                   SystemTime.Equals(realTimeData.SystemTime);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // EventVersion is left out of the hash, which stays consistent with Equals because
                // equal instances still share every field used here.
                var hashCode = EventId;
                // Hashes the array by contents, matching Equals.
                hashCode = (hashCode * 397) ^ Data.Aggregate(0, (h, b) => unchecked(h * 31 + b));
                hashCode = (hashCode * 397) ^ ProviderGuid.GetHashCode();
                hashCode = (hashCode * 397) ^ SystemTime.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// A null or empty payload becomes an empty array. For example, bytes 03 00 41 42 43 give
        /// length 5, and 5 − 2 = 3 matches the prefix read on a little-endian machine, so 41 42 43
        /// is returned. A payload whose prefix does not match is returned unchanged.
        /// </summary>
        private byte[] GetDataInternal(TraceEvent traceEvent)
        {
            var eventData = traceEvent.EventData();
            if (eventData == null || eventData.Length == 0)
            {
                return Array.Empty<byte>();
            }

            if (eventData.Length >= MessageHeaderSize &&
                eventData.Length - MessageHeaderSize == BitConverter.ToUInt16(eventData, 0))
            {
                eventData = eventData.Skip(MessageHeaderSize).ToArray();
            }

            return eventData;
        }
    }
}
