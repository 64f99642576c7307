using Newtonsoft.Json.Linq;

namespace HostCommandUiTypes.Api.Layouts.BitmapFieldLayout
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IBitmapField
    {
        string Text { get; set; }
        JValue Value { get; set; }
        bool? Default { get; set; }
        bool Checked { get; }
    }
}
