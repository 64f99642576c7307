/*
 * Turns an event's payload into a name-to-value dictionary, giving an empty dictionary for a null
 * event.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.Diagnostics.Tracing;

namespace Etw.Core.DataCollector.Extensions
{
    static class TraceEventExtensions
    {
        internal static IDictionary<string, object> GetPayloads(this TraceEvent traceEvent)
        {
            // Each payload name becomes a key whose value is read through PayloadByName.
            return traceEvent == null 
                ? ImmutableDictionary<string, object>.Empty 
                : traceEvent.PayloadNames.ToImmutableDictionary(payLoad => payLoad, traceEvent.PayloadByName);
        }
    }
}
