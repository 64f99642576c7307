using Newtonsoft.Json.Linq;
using HostCommandUiTypes.Api.Field;

namespace HostCommandUiTypes.Api.HostCommand
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IHostCommand
    {
        JValue CmdId { get; set; }
        ICmdField Data { get; }
    }
}
