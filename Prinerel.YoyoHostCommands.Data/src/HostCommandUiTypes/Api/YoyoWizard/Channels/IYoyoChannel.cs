using System.Collections.Generic;

namespace HostCommandUiTypes.Api.YoyoWizard.Channels
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IYoyoChannel
    {
        string Name { get; set; }
        string TypeEnum { get; set; }
        uint Value { get; set; }
        string ScreenType { get; set; }
        IDictionary<string, string> ScreenData { get; set; }
        IEnumerable<string> CommandTypes { get; set; }
        IEnumerable<string> HwDeps { get; set; }
        bool IsHidden { get; set; }
    }
}
