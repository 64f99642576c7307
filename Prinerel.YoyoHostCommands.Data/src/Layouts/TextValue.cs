/*
 * One dropdown option: display Text and its raw Value, which DropdownFieldLayout.SetValue compares
 * with a number.
 */
using HostCommandUiTypes.Api.Layouts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerel.YoyoHostCommands.Data.Layouts
{
    public class TextValue : ITextValue
    {
        [JsonProperty]
        public string Text { get; set; } = string.Empty;

        [JsonProperty]
        public JValue Value { get; set; }
    }
}
