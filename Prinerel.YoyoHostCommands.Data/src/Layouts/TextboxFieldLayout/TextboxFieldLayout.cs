/*
 * Keeps a textbox field's number exactly as set; Mask, Default and MaxVal come from JSON but
 * neither SetValue nor GetValue applies them, so any uint is stored unchanged.
 */
using HostCommandUiTypes.Api.Layouts.TextboxFieldLayout;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerel.YoyoHostCommands.Data.Layouts.TextboxFieldLayout
{
    public class TextboxFieldLayout : ITextboxFieldLayout, IFieldLayoutSetValue
    {
        [JsonProperty]
        public JValue Mask { get; set; }

        [JsonProperty]
        public JValue Default { get; set; }

        [JsonProperty]
        public JValue MaxVal { get; set; }

        private uint _val { get; set; }

        public void SetValue(uint value)
        {
            _val = value;
        }

        public uint GetValue()
        {
            return _val;
        }
    }
}
