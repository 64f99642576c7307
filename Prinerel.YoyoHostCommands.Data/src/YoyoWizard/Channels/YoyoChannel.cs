/*
 * Describes one channel as read from JSON: name, enum name, numeric value, a screen type with
 * string key-value screen data, command types, hardware dependency names and a hidden flag.
 * Collections default to empty except CommandTypes, which stays null when the JSON omits it.
 */
using HostCommandUiTypes.Api.YoyoWizard.Channels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Prinerel.YoyoHostCommands.Data.YoyoWizard.Channels
{
    public class YoyoChannel : IYoyoChannel
    {
        [JsonProperty]
        public string Name { get; set; } = string.Empty;

        [JsonProperty]
        public string TypeEnum { get; set; } = string.Empty;

        [JsonProperty]
        public uint Value { get; set; }

        [JsonProperty]
        public string ScreenType { get; set; } = string.Empty;

        [JsonProperty]
        public IDictionary<string, string> ScreenData { get; set; } = new Dictionary<string, string>();

        [JsonProperty]
        public IEnumerable<string> CommandTypes { get; set; }

        [JsonProperty]
        public IEnumerable<string> HwDeps { get; set; } = Enumerable.Empty<string>();

        [JsonProperty]
        public bool IsHidden { get; set; }
    }
}
