/*
 * Holds one instance's name with a raw reading and its timestamp, each mapped to JSON under its
 * property name.
 */
using Newtonsoft.Json;

namespace PRINEREL.PcwData.Net.Data
{
    public class CounterInstanceData
    {
        [JsonProperty]
        public string InstanceName { get; set; } = null;

        [JsonProperty]
        public long RawValue { get; set; }

        [JsonProperty]
        public long Timestamp { get; set; }
    }
}
