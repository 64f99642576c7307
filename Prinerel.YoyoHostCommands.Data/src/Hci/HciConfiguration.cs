/*
 * One configuration of an HCI command: a raw Type token plus a CmdField read from the "Data" key
 * and exposed as ICmdField.
 */
using HostCommandUiTypes.Api;
using HostCommandUiTypes.Api.Field;
using HostCommandUiTypes.Api.Hci;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prinerel.YoyoHostCommands.Data.Field;

namespace Prinerel.YoyoHostCommands.Data.Hci
{
    class HciConfiguration : IHciConfiguration
    {
        [JsonProperty]
        public JValue Type { get; set; }

        [JsonProperty("Data")]
        internal CmdField DataInternal { get; set; }

        [JsonIgnore]
        public ICmdField Data => DataInternal;
    }
}
