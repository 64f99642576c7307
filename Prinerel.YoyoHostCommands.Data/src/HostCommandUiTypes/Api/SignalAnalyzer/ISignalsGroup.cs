using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace HostCommandUiTypes.Api.SignalAnalyzer
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface ISignalsGroup
    {
        string Name { get; set; }
        JValue Number { get; set; }
        IEnumerable<ISignal> Signals { get; }
        bool Selected { get; set; }
    }
}
