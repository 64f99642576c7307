/*
 * A named, numbered group of signals with a selected flag, read from lowercase JSON keys;
 * SignalsInternal receives the list and Signals exposes it read-only as ISignal.
 */
using HostCommandUiTypes.Api.SignalAnalyzer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Prinerel.YoyoHostCommands.Data.SignalAnalyzer
{
    public class SignalsGroup : ISignalsGroup
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("number")]
        public JValue Number { get; set; }

        [JsonProperty("signals")]
        public IEnumerable<Signal> SignalsInternal { get; set; } = Enumerable.Empty<Signal>();

        [JsonIgnore]
        public IEnumerable<ISignal> Signals => SignalsInternal;
        
        [JsonProperty("selected")]
        public bool Selected { get; set; }
    }
}
