using System.Collections.Generic;

namespace HostCommandUiTypes.Api.Field
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface ICmdFieldDependency
    {
        string FieldName { get; set; }
        IEnumerable<ILayoutKeyValue> DependencyCases { get; }
    }
}
