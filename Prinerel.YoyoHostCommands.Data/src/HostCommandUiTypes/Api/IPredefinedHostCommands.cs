using System.Collections.Generic;
using HostCommandUiTypes.Api.Hci;

namespace HostCommandUiTypes.Api
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IPredefinedHostCommands
    {
        IDictionary<string, IEnumerable<HostCommand.IGroup>> HwToGroups { get; }
        IDictionary<uint, IHciCommand> OpCodeToHciCommand { get; }
    }
}
