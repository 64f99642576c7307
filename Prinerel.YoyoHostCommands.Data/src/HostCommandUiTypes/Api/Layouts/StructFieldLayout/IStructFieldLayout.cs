using System.Collections.Generic;
using HostCommandUiTypes.Api.Field;
using HostCommandUiTypes.Api.Layouts;

namespace HostCommandUiTypes.Api.Layouts.StructFieldLayout
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IStructFieldLayout : ICmdFieldLayout
    {
        IEnumerable<ICmdField> Fields { get; }
    }
}
