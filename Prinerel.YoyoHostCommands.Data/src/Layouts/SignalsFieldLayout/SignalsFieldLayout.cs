/*
 * Keeps a signal-analyzer field's number exactly as set; GroupFieldName is read from JSON but not
 * used by SetValue or GetValue.
 */
using HostCommandUiTypes.Api.Layouts.SignalsFieldLayout;
using Newtonsoft.Json;

namespace Prinerel.YoyoHostCommands.Data.Layouts.SignalsFieldLayout
{
    public class SignalsFieldLayout : ISignalsFieldLayout, IFieldLayoutSetValue
    {
        private uint _val;

        [JsonProperty]
        public string GroupFieldName { get; set; } = string.Empty;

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
