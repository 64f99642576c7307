/*
 * Holds one named counter's value, when it last changed, and the whole seconds elapsed since that
 * change.
 */
namespace PRINEREL.WiFiMonitor.Net.Service
{
    public class BtCoExtSarCounterData
    {
        public long RawValue { get; set; }
        public ulong ElapsedTimestamp { get; set; }
        public ulong LastUpdateTimestamp { get; set; }
        public string CounterName { get; set; } = null;
    }
}
