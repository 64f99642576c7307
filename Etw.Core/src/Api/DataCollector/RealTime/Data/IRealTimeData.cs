/*
 * Describes one real-time trace event: its identity, provider, timestamp, raw bytes and named
 * payload values. Being IEquatable, it fits the IMessageQueue item constraint.
 */
using System;
using System.Collections.Generic;

namespace Etw.Core.Api.DataCollector.RealTime.Data
{

    public interface IRealTimeData : IEquatable<IRealTimeData>
    {
        int EventId { get; }
        int EventVersion { get; }
        string EventName { get; }
        Guid ProviderGuid { get; }
        DateTime SystemTime { get; }

        byte[] Data { get; }
        IDictionary<string, object> PayloadsMap { get;}
    }
}
