/*
 * Names the field whose value controls this one and lists value-to-layout cases;
 * CmdFieldExtensions.SetValue takes the first case whose Key equals the new value.
 */
using HostCommandUiTypes.Api.Field;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Prinerel.YoyoHostCommands.Data.Field
{
    class CmdFieldDependency : ICmdFieldDependency
    {
        [JsonProperty]
        public string FieldName { get; set; } = string.Empty;

        [JsonProperty("DependencyCases")]
        internal IEnumerable<LayoutKeyValue> DependencyCasesInternal { get; set; } = Enumerable.Empty<LayoutKeyValue>();

        [JsonIgnore]
        public IEnumerable<ILayoutKeyValue> DependencyCases => DependencyCasesInternal;
    }
}
