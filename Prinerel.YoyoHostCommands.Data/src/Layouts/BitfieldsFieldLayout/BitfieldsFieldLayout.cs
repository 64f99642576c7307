/*
 * Splits one packed number into named bit ranges and rebuilds it. SetValue stores in each Bitfield
 * the bits selected by its Mask at its StartIndex; GetValue shifts each stored piece back and ORs
 * them.
 */
using HostCommandUiTypes.Api.Layouts.BitfieldsFieldLayout;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Prinerel.YoyoHostCommands.Data.Layouts.BitfieldsFieldLayout
{
    class Bitfield : IBitfield
    {
        private uint _value;

        [JsonProperty]
        public string Name { get; set; } = string.Empty;

        [JsonProperty]
        public JValue Mask { get; set; }

        [JsonProperty]
        public JValue StartIndex { get; set; }

        public uint GetValue()
        {
            return _value;
        }

        public void SetValue(uint value)
        {
            _value = value;
        }
    }
    class BitfieldsFieldLayout : IBitfieldsFieldLayout, IFieldLayoutSetValue
    {
        [JsonProperty("Fields")]
        internal IEnumerable<Bitfield> FieldsInternal { get; set; } = Enumerable.Empty<Bitfield>();

        [JsonIgnore]
        public IEnumerable<IBitfield> Fields => FieldsInternal;

        public uint GetValue()
        {
            // Pieces are ORed without re-applying Mask, so the 3 below comes back as 0x30.
            return FieldsInternal.Aggregate((uint)0,
                (current, bitfield) => current | (bitfield.GetValue() << bitfield.StartIndex.ToObject<int>()));
        }

        public void SetValue(uint value)
        {
            foreach (var field in FieldsInternal)
            {
                var mask = field.Mask.ToObject<uint>();
                var startIndex = field.StartIndex.ToObject<int>();
                // Masking after the shift keeps only Mask's width: mask 3 at index 4 with value
                // 0xB5 stores 3.
                field.SetValue(((value & (mask << startIndex)) >> startIndex) & mask);
            }
        }
    }
}
