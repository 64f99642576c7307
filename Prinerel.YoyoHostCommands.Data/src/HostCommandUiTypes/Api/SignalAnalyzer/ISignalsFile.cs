using System.Collections.Generic;

namespace HostCommandUiTypes.Api.SignalAnalyzer
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface ISignalsFile
    {
        string Name { get; set; }
        IEnumerable<ISignalsGroup> Groups { get; }
    }
}
