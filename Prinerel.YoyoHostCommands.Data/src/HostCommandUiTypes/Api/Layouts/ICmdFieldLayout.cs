namespace HostCommandUiTypes.Api.Layouts
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface ICmdFieldLayout
    {
    }
}
