using System.Collections.Generic;

namespace HostCommandUiTypes.Api.YoyoWizard.Channels
{
    /// <summary>
    /// UI data contract of the host-command model, implemented by Prinerel.YoyoHostCommands.Data.
    /// </summary>
    public interface IYoyoChannelGroup
    {
        IDictionary<string, IYoyoChannel> Channels { get; }
        string Name { get; set; }
        uint MaxChannels { get; set; }
        string SourceName { get; set; }
        string MultiSourceName { get; set; }
        string MultiSourceEnumName { get; set; }
    }
}
