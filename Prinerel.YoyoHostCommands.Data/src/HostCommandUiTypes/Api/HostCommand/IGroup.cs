using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace HostCommandUiTypes.Api.HostCommand
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IGroup
    {
        JValue GroupId { get; set; }
        IEnumerable<IHostCommand> Commands { get; }
    }
}
