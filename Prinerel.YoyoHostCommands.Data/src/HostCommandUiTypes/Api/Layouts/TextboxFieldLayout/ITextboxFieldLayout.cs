using Newtonsoft.Json.Linq;
using HostCommandUiTypes.Api.Layouts;

namespace HostCommandUiTypes.Api.Layouts.TextboxFieldLayout
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface ITextboxFieldLayout : ICmdFieldLayout
    {
        JValue Mask { get; set; }
        JValue Default { get; set; }
        JValue MaxVal { get; set; }
    }
}
