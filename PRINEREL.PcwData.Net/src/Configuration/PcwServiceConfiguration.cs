/*
 * Holds the data folder path, which Newtonsoft.Json maps under the name DataFolder.
 */
using Newtonsoft.Json;

namespace PRINEREL.PcwData.Net.Configuration
{
    public class PcwServiceConfiguration
    {
        [JsonProperty]
        public string DataFolder { get; set; }
    }
}
