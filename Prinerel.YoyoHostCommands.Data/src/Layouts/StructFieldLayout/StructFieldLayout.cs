/*
 * Holds a struct field's child fields in order; CmdFieldExtensions sums their bit sizes and fills
 * them from consecutive slices of one hex string, recursing into child structs.
 */
using HostCommandUiTypes.Api.Field;
using HostCommandUiTypes.Api.Layouts.StructFieldLayout;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Prinerel.YoyoHostCommands.Data.Field;

namespace Prinerel.YoyoHostCommands.Data.Layouts.StructFieldLayout
{
    public class StructFieldLayout : IStructFieldLayout
    {
        [JsonIgnore]
        public IEnumerable<ICmdField> Fields => FieldsInternal;

        [JsonProperty("Fields")]
        public IEnumerable<CmdField> FieldsInternal { get; set; } = Enumerable.Empty<CmdField>();
    }
}
