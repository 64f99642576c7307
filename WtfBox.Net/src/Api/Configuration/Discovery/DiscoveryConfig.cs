/*
 * Holds the discovery section of the JSON configuration: three address strings and two integer
 * settings, each bound to a snake_case key.
 */
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.Discovery
{
    public sealed class DiscoveryConfig
    {
        [JsonProperty("discovery_address")] public string DiscoveryAddress { get; set; }

        /// <summary>
        /// Json.NET only sets properties that appear in the input, so a missing key leaves this
        /// integer and the next one at zero.
        /// </summary>
        [JsonProperty("discovery_deadline")] public int DiscoveryDeadLine { get; set; }

        [JsonProperty("discovery_interval")] public int DiscoveryInternal { get; set; }

        [JsonProperty("resolve_address")] public string ResolveAddress { get; set; }

        [JsonProperty("updates_address")] public string UpdatesAddress { get; set; }
    }
}
