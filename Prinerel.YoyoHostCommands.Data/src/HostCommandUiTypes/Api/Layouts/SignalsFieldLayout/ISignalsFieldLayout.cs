using HostCommandUiTypes.Api.Layouts;

namespace HostCommandUiTypes.Api.Layouts.SignalsFieldLayout
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface ISignalsFieldLayout : ICmdFieldLayout
    {
        string GroupFieldName { get; set; }
    }
}
