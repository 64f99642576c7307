using System.Collections.Generic;
using HostCommandUiTypes.Api.Layouts;

namespace HostCommandUiTypes.Api.Layouts.BitfieldsFieldLayout
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IBitfieldsFieldLayout : ICmdFieldLayout
    {
        IEnumerable<IBitfield> Fields { get; }
    }
}
