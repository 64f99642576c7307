/*
 * CounterConfigData is what a caller sends for each counter: a sampling interval in milliseconds
 * and the counter's identity. PCWRealTimeCounterData is the live state StartRTSession builds from
 * it, holding the sample list that OnTick fills and GetRTSamples drains.
 */
using System.Diagnostics;
using System.Collections.Generic;
using Newtonsoft.Json;
using PRINEREL.PcwData.Net.Data;

namespace PRINEREL.PcwService.Net.Service
{
    public class CounterConfigData
    {
        [JsonProperty("samplingInterval")]
        public int SamplingInterval { get; set; }

        [JsonProperty("counter")]
        public CounterData Counter { get; set; } = null;
    }

    internal class PCWRealTimeCounterData
    {
        [JsonProperty("samplingInterval")]
        internal int SamplingInterval { get; set; }

        [JsonProperty("samples")]
        internal List<CounterValue> CyclicSamplesList { get; set; } = null;

        [JsonProperty("counter")]
        internal PerformanceCounter Counter { get; set; } = null;

        [JsonProperty("counterData")]
        internal CounterData CounterData { get; set; } = new CounterData();
    }
}
