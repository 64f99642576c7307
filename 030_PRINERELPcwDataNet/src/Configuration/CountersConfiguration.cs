using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PRINEREL.PcwData.Net.Data;

namespace PRINEREL.PcwData.Net.Configuration
{
    public class CountersConfiguration : System.IEquatable<CountersConfiguration>
    {
        /// <summary>
        /// Defaults to an empty sequence so Count() in Equals works when JSON omits "counters".
        /// </summary>
        [JsonProperty("counters")]
        public IEnumerable<CounterData> Counters { get; set; } = Enumerable.Empty<CounterData>();

        [JsonProperty("samplingInterval")]
        public int SamplingInterval { get; set; }

        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Only the flags and the counter count are compared, so two configurations with different
        /// counters of equal number are equal. A null other throws.
        /// </summary>
        public bool Equals(CountersConfiguration other)
        {
            bool result =
                this.IsEnabled == other.IsEnabled &&
                this.SamplingInterval == other.SamplingInterval &&
                this.Counters.Count() == other.Counters.Count();

            return result;
        }
    }
}
