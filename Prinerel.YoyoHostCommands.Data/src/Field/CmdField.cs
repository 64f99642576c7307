/*
 * Holds one command field as read from JSON: name, type string, bit size, flags, comment and the
 * raw layout object. CmdFieldExtensions turns Layout into a typed layout kept in LayoutInstance
 * when a value is set.
 */
using HostCommandUiTypes.Api.Field;
using HostCommandUiTypes.Api.Layouts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Prinerel.YoyoHostCommands.Data.Field
{
    public class CmdField : ICmdField
    {
        [JsonProperty]
        public string Name { get; set; } = string.Empty;

        [JsonProperty]
        public string Type { get; set; } = string.Empty;

        [JsonProperty]
        public JValue Size { get; set; }

        [JsonProperty]
        public bool? Readonly { get; set; }

        [JsonProperty]
        public string Comment { get; set; } = string.Empty;

        [JsonProperty]
        public JObject Layout { get; set; }

        [JsonProperty("CmdFieldDependency")]
        internal CmdFieldDependency CmdFieldDependencyInternal { get; set; }

        [JsonIgnore]
        public ICmdFieldDependency CmdFieldDependency => CmdFieldDependencyInternal;

        public IDictionary<string, string> Metadata { get; set; }

        [JsonIgnore]
        public ICmdFieldLayout LayoutInstance { get; set; }

        /// <summary>
        /// The sibling whose dependency names this field; setting this field's value may replace
        /// that sibling's Layout.
        /// </summary>
        [JsonIgnore]
        public CmdField DependentField { get; set; }
    }
}
