/*
 * One counter's name, raw value and sample timestamp, as built by WifiMonitorPCW.
 */
namespace PRINEREL.WiFiMonitor.Net.Service
{
    public class PCWCounterData
    {
        public long RawValue { get; set; }
        public long Timestamp { get; set; }
        public string CounterName { get; set; } = null;
    }
}
