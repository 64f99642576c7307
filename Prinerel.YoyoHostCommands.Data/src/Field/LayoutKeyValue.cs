/*
 * One dependency case: when the controlling field's value equals Key, Value becomes the dependent
 * field's Layout.
 */
using HostCommandUiTypes.Api.Field;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerel.YoyoHostCommands.Data.Field
{
    class LayoutKeyValue : ILayoutKeyValue
    {
        [JsonProperty]
        public JValue Key { get; set; }

        [JsonProperty]
        public JObject Value { get; set; }
    }
}
