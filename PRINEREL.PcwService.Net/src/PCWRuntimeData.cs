/*
 * PCWRunTimeSessionData holds one session's counters in order, indexed by the counterId its timers
 * pass to OnTick. PCWCounterData pairs a counter with a single sample.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using System.Collections.Generic;
using PRINEREL.PcwData.Net.Data;

namespace PRINEREL.PcwService.Net.Service
{
    internal class PCWCounterData
    {
        internal PerformanceCounter Counter { get; set; } = null;
        internal CounterValue Sample { get; set; } = null;
    }

    internal class PCWRunTimeSessionData
    {
        [JsonProperty("Counters")]
        internal List<PCWRealTimeCounterData> Counters { get; set; }
    }
}
