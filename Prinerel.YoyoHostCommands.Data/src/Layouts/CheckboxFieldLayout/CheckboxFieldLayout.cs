/*
 * Maps a number to one checkbox: any nonzero value checks it, and GetValue returns 1 or 0, so 4
 * reads back as 1. Default is not used here.
 */
using HostCommandUiTypes.Api.Layouts.CheckboxFieldLayout;
using Newtonsoft.Json;

namespace Prinerel.YoyoHostCommands.Data.Layouts.CheckboxFieldLayout
{
    class CheckboxFieldLayout : ICheckboxFieldLayout, IFieldLayoutSetValue
    {
        [JsonProperty]
        public bool? Default { get; set; }

        public bool Checked { get; set; }

        public uint GetValue()
        {
            return (uint)(Checked ? 1 : 0);
        }

        public void SetValue(uint value)
        {
            Checked = value != 0;
        }
    }
}
