/*
 * One signal entry read from the lowercase JSON keys value, checked and name, with Value kept as a
 * raw JSON token.
 */
using HostCommandUiTypes.Api.SignalAnalyzer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerel.YoyoHostCommands.Data.SignalAnalyzer
{
    public class Signal : ISignal
    {
        [JsonProperty("value")]
        public JValue Value { get; set; }

        [JsonProperty("checked")]
        public bool Checked { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
    }
}
