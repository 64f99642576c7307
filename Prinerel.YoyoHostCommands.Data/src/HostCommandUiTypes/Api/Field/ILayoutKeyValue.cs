using Newtonsoft.Json.Linq;

namespace HostCommandUiTypes.Api.Field
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface ILayoutKeyValue
    {
        JValue Key { get; set; }
        JObject Value { get; set; }
    }
}
