/*
 * Maps an HCI command's JSON: a raw OpCode and its configurations, filled into HciConfiguration
 * objects and exposed read-only through the interface type.
 */
using HostCommandUiTypes.Api.Hci;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Prinerel.YoyoHostCommands.Data.Hci
{
    class HciCommand : IHciCommand
    {
        [JsonProperty]
        public JValue OpCode { get; set; }

        [JsonProperty("Configurations")]
        internal IEnumerable<HciConfiguration> ConfigurationsInternal { get; set; }

        [JsonIgnore]
        public IEnumerable<IHciConfiguration> Configurations => ConfigurationsInternal;
    }
}
