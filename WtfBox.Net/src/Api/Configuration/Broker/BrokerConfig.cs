/*
 * Holds the broker section of the JSON configuration: three address strings, each bound to its
 * snake_case key.
 */
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.Broker
{
    public sealed class BrokerConfig
    {
        [JsonProperty("out_address")] public string OutAddress { get; set; }

        [JsonProperty("pub_address")] public string PubAddress { get; set; }

        [JsonProperty("send_address")] public string SendAddress { get; set; }
    }
}
