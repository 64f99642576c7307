/*
 * Treats a number as a set of flags, one BitmapField per flag value. SetValue checks each entry
 * that shares any bit with the input; GetValue adds up the Values of the checked entries.
 */
using HostCommandUiTypes.Api.Layouts.BitmapFieldLayout;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Prinerel.YoyoHostCommands.Data.Layouts.BitmapFieldLayout
{
    class BitmapField : IBitmapField
    {
        private bool _checked;

        [JsonProperty]
        public string Text { get; set; } = string.Empty;

        [JsonProperty]
        public JValue Value { get; set; }

        [JsonProperty]
        public bool? Default { get; set; }

        /// <summary>
        /// No setter, so Json.NET writes this but cannot fill it from JSON; only SetValue changes
        /// it.
        /// </summary>
        [JsonProperty]
        public bool Checked => _checked;

        public uint GetValue()
        {
            if (!_checked) return 0;
            return Value.ToObject<uint>();
        }

        public void SetValue(bool val)
        {
            _checked = val;
        }
    }
    class BitmapFieldLayout : IBitmapFieldLayout, IFieldLayoutSetValue
    {
        [JsonProperty("Data")]
        internal IEnumerable<BitmapField> DataInternal { get; set; } = Enumerable.Empty<BitmapField>();

        [JsonIgnore]
        public IEnumerable<IBitmapField> Data => DataInternal;

        public uint GetValue()
        {
            return DataInternal.Aggregate((uint)0, (current, bitmapField) => current + bitmapField.GetValue());
        }

        public void SetValue(uint value)
        {
            foreach (var field in DataInternal)
            {
                // Entries 1, 2 and 4 with input 5 check the first and third; GetValue then returns
                // 5.
                field.SetValue((field.Value.ToObject<uint>() & value) != 0);
            }
        }
    }
}
