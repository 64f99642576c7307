using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using HostCommandUiTypes.Api.Layouts;

namespace HostCommandUiTypes.Api.Field
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface ICmdField
    {
        string Name { get; set; }
        string Type { get; set; }
        /// <summary>
        /// Size is a JValue, so it keeps whatever JSON primitive the source gives.
        /// </summary>
        JValue Size { get; set; }
        /// <summary>
        /// Readonly is nullable, so an absent value stays distinct from false.
        /// </summary>
        bool? Readonly { get; set; }
        string Comment { get; set; }
        JObject Layout { get; set; }
        ICmdFieldDependency CmdFieldDependency { get; }
        IDictionary<string, string> Metadata { get; set; }
        ICmdFieldLayout LayoutInstance { get; set; }
    }
}
