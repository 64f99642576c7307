using Newtonsoft.Json.Linq;

namespace HostCommandUiTypes.Api.Layouts
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface ITextValue
    {
        string Text { get; set; }
        JValue Value { get; set; }
    }
}
