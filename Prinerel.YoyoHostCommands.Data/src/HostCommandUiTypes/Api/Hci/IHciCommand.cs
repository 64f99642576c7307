using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace HostCommandUiTypes.Api.Hci
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IHciCommand
    {
        JValue OpCode { get; set; }
        IEnumerable<IHciConfiguration> Configurations { get; }
    }
}
