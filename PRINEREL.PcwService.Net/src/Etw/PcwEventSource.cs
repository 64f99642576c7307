using System.Diagnostics.Tracing;
using PRINEREL.PcwData.Net.Data;

namespace PRINEREL.PcwService.Net.Etw
{
    /// <summary>
    /// The ETW provider that each sampled counter value is written to; the "guid" endpoint hands
    /// out its Guid so a trace session can enable it.
    /// </summary>
    [EventSource(Name = "PRINEREL-PcwService")]
    internal sealed class PcwEventSource : EventSource
    {
        internal static readonly PcwEventSource Log = new PcwEventSource();

        private PcwEventSource()
        {
        }

        [NonEvent]
        internal void CounterTick(CounterValue counterValue) =>
            CounterTick(counterValue.Counter.ToString(), counterValue.RawValue, counterValue.Timestamp);

        [Event(1, Level = EventLevel.Informational)]
        private void CounterTick(string counter, long rawValue, long timestamp) =>
            WriteEvent(1, counter, rawValue, timestamp);
    }
}
