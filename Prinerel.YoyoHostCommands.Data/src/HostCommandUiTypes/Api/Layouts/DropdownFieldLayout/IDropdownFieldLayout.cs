using System.Collections.Generic;
using HostCommandUiTypes.Api.Layouts;

namespace HostCommandUiTypes.Api.Layouts.DropdownFieldLayout
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IDropdownFieldLayout : ICmdFieldLayout
    {
        string SourceName { get; set; }
        IEnumerable<ITextValue> Data { get; }
        ITextValue Default { get; }
    }
}
