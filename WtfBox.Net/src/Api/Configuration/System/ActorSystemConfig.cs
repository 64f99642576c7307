/*
 * Holds the actor system section: seven address strings and an api string. The null! initializers
 * only silence nullable warnings, so a key missing from the JSON leaves its property null.
 */
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.System
{
    public sealed class ActorSystemConfig
    {
        [JsonProperty("discovery_address")] public string DiscoveryAddress { get; set; } = null!;

        [JsonProperty("host_address")] public string HostAddress { get; set; } = null!;

        [JsonProperty("pub_address")] public string PublishAddress { get; set; } = null!;

        [JsonProperty("resolve_address")] public string ResolveAddress { get; set; } = null!;

        [JsonProperty("send_address")] public string SendAddress { get; set; } = null!;

        [JsonProperty("sub_address")] public string SubAddress { get; set; } = null!;

        [JsonProperty("updates_address")] public string UpdatesAddress { get; set; } = null!;

        [JsonProperty("api")] public string Api { get; set; } = null!;
    }
}
