/*
 * Root object of the JSON configuration file, with one property for each top-level section, so it
 * deserializes in a single pass; an absent section stays null.
 */
using Newtonsoft.Json;
using Wtf.Net.Api.Configuration.Broker;
using Wtf.Net.Api.Configuration.Discovery;
using Wtf.Net.Api.Configuration.GateWay;
using Wtf.Net.Api.Configuration.Log;

namespace Wtf.Net.Api.Configuration.Wtf
{
    public sealed class WtfConfiguration
    {
        /// <summary>
        /// Inside this namespace, System resolves to the sibling Configuration.System namespace,
        /// not the global one.
        /// </summary>
        [JsonProperty("actorsystem")] public System.ActorSystemConfig ActorSystemConfig { get; set; } = null!;

        [JsonProperty("broker")] public BrokerConfig BrokerConfig { get; set; } = null!;

        [JsonProperty("discovery")] public DiscoveryConfig DiscoveryConfig { get; set; } = null!;

        [JsonProperty("gateway")] public GateWayConfig GateWayConfig { get; set; } = null!;

        [JsonProperty("log")] public LogConfig LogConfig { get; set; } = null!;
    }
}
