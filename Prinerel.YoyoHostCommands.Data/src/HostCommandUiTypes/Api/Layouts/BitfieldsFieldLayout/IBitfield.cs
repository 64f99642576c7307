using Newtonsoft.Json.Linq;

namespace HostCommandUiTypes.Api.Layouts.BitfieldsFieldLayout
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IBitfield
    {
        string Name { get; set; }
        JValue Mask { get; set; }
        JValue StartIndex { get; set; }
    }
}
