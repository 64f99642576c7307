using System.Collections.Generic;
using HostCommandUiTypes.Api.Layouts;

namespace HostCommandUiTypes.Api.Layouts.BitmapFieldLayout
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IBitmapFieldLayout : ICmdFieldLayout
    {
        IEnumerable<IBitmapField> Data { get; }
    }
}
