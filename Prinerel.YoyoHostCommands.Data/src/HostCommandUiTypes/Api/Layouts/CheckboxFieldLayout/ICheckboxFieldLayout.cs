using HostCommandUiTypes.Api.Layouts;

namespace HostCommandUiTypes.Api.Layouts.CheckboxFieldLayout
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface ICheckboxFieldLayout : ICmdFieldLayout
    {
        bool? Default { get; set; }
        bool Checked { get; set; }
    }
}
