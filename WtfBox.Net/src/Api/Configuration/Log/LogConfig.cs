/*
 * Holds the log section: two strings read from the wtflog and actorlog keys.
 */
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.Log
{
    public sealed class LogConfig
    {
        [JsonProperty("wtflog")] public string WtfLog { get; set; } = null!;

        [JsonProperty("actorlog")] public string ActorLog { get; set; } = null!;
    }
}
