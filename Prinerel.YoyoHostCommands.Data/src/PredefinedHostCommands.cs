/*
 * Top-level collection of predefined commands: groups keyed by a hardware string and HCI commands
 * keyed by opcode. Json.NET fills the internal dictionaries through their attributes, and the
 * public properties return those same dictionaries.
 */
using HostCommandUiTypes.Api;
using HostCommandUiTypes.Api.Hci;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prinerel.YoyoHostCommands.Data
{
    class PredefinedHostCommands : IPredefinedHostCommands
    {
        [JsonIgnore]
        public IDictionary<string, IEnumerable<HostCommandUiTypes.Api.HostCommand.IGroup>> HwToGroups => HwToGroupsInternal;

        [JsonIgnore]
        public IDictionary<uint, IHciCommand> OpCodeToHciCommand => OpCodeToHciCommandInternal;

        [JsonProperty]
        internal IDictionary<string, IEnumerable<HostCommandUiTypes.Api.HostCommand.IGroup>> HwToGroupsInternal { get; set; }

        [JsonProperty]
        internal IDictionary<uint, IHciCommand> OpCodeToHciCommandInternal { get; set; }
    }
}
