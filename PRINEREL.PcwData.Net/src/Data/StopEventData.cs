/*
 * Carries a stop reason string, mapped to the JSON key "stopReason".
 */
using Newtonsoft.Json;

namespace PRINEREL.PcwData.Net.Data
{
    public class StopEventData
    {
        [JsonProperty("stopReason")]
        public string StopReason { get; set; }
    }
}
