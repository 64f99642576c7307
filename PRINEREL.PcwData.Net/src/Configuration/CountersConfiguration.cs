using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PRINEREL.PcwData.Net.Data;

namespace PRINEREL.PcwData.Net.Configuration
{
    public class CountersConfiguration : System.IEquatable<CountersConfiguration>
    {
        /// <summary>
        /// Defaults to an empty sequence so Equals works when JSON omits "counters".
        /// </summary>
        [JsonProperty("counters")]
        public IEnumerable<CounterData> Counters { get; set; } = Enumerable.Empty<CounterData>();

        [JsonProperty("samplingInterval")]
        public int SamplingInterval { get; set; }

        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The flags and the counters (category, counter and instance, in order) are compared. A null
        /// other throws.
        /// </summary>
        public bool Equals(CountersConfiguration other)
        {
            return
                this.IsEnabled == other.IsEnabled &&
                this.SamplingInterval == other.SamplingInterval &&
                this.Counters.Select(c => c.ToString()).SequenceEqual(other.Counters.Select(c => c.ToString()));
        }
    }
}
