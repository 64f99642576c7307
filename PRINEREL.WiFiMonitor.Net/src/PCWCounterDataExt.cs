/*
 * A named counter holding an array of raw values with one timestamp.
 */
namespace PRINEREL.WiFiMonitor.Net.Service
{
    public class PCWCounterDataExt
    {
        public long[] RawValue { get; set; }
        public long Timestamp { get; set; }
        public string CounterName { get; set; } = null;
    }
}
