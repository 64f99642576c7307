using Newtonsoft.Json.Linq;
using HostCommandUiTypes.Api.Field;

namespace HostCommandUiTypes.Api.Hci
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IHciConfiguration
    {
        JValue Type { get; set; }
        ICmdField Data { get; }
    }
}
