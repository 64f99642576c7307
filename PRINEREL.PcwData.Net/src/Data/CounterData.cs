/*
 * Names one counter by category, counter and instance, with an active flag, all as JSON
 * properties.
 */
using Newtonsoft.Json;

namespace PRINEREL.PcwData.Net.Data
{
    public sealed class CounterData
    {
        [JsonProperty]
        public bool Active { get; set; }

        /// <summary>
        /// Nulls join as empty text, so category A, counter B and no instance give "A/B/";
        /// CountersConfiguration compares counters by this string.
        /// </summary>
        public override string ToString()
        {
            return this.Category + "/" + this.Counter + "/" + this.Instance;
        }

        [JsonProperty]
        public string Category { get; set; } = null;

        [JsonProperty]
        public string Counter { get; set; } = null;

        [JsonProperty]
        public string Instance { get; set; } = null;
    }
}
