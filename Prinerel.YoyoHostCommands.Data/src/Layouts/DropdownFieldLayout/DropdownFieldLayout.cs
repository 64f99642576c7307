/*
 * Holds a dropdown's options and the one currently chosen. SetValue picks the first option whose
 * Value equals the number; GetValue and GetStringValue report it.
 */
using HostCommandUiTypes.Api.Layouts;
using HostCommandUiTypes.Api.Layouts.DropdownFieldLayout;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Prinerel.YoyoHostCommands.Data.Layouts.DropdownFieldLayout
{
    public class DropdownFieldLayout : IDropdownFieldLayout, IFieldLayoutSetValue
    {
        private TextValue _currentVal;

        [JsonProperty("SourceName")]
        public string SourceName { get; set; }

        [JsonProperty("Data")]
        public IEnumerable<TextValue> DataInternal { get; set; } = Enumerable.Empty<TextValue>();

        [JsonIgnore]
        public IEnumerable<ITextValue> Data => DataInternal;

        [JsonIgnore]
        public ITextValue Default => DefaultInternal;

        [JsonProperty("Default")]
        public TextValue DefaultInternal { get; set; }

        public uint GetValue()
        {
            return _currentVal?.Value?.ToObject<uint>() ?? 0;
        }

        public string GetStringValue()
        {
            return _currentVal?.Text ?? string.Empty;
        }

        public void SetValue(uint value)
        {
            // No match, or only options with a null Value, leaves nothing chosen, so GetValue
            // gives 0 and GetStringValue an empty string; with options Off=0 and On=1, 1 selects
            // On.
            _currentVal = DataInternal.FirstOrDefault(i => i.Value?.ToObject<uint>() == value);
        }
    }
}
