/*
 * A named counter whose raw value is held as text, with a timestamp.
 */
namespace PRINEREL.WiFiMonitor.Net.Service
{
    public class PCWCounterDataString
    {
        public long Timestamp { get; set; }
        public string CounterName { get; set; } = null;
        public string RawValue { get; set; } = null;
    }
}
