using Newtonsoft.Json.Linq;

namespace HostCommandUiTypes.Api.SignalAnalyzer
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface ISignal
    {
        JValue Value { get; set; }
        bool Checked { get; set; }
        string Name { get; set; }
    }
}
