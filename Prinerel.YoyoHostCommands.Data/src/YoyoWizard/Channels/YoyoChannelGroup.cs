/*
 * Describes a group of channels: a name, source names, a channel limit and channels keyed by
 * string, which Json.NET fills into ChannelsImp from the "Channels" key.
 */
using HostCommandUiTypes.Api.YoyoWizard.Channels;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prinerel.YoyoHostCommands.Data.YoyoWizard.Channels
{
    public class YoyoChannelGroup : IYoyoChannelGroup
    {
        [JsonIgnore]
        public IDictionary<string, IYoyoChannel> Channels
        {
            // Builds a new dictionary on every access, so adding or removing keys in it leaves
            // ChannelsImp unchanged, while the channel objects themselves are shared.
            get {
                var dict = new Dictionary<string, IYoyoChannel>();
                foreach (var key in ChannelsImp.Keys)
                {
                    dict[key] = ChannelsImp[key];
                }
                return dict;
            }
        }

        [JsonProperty]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("Channels")]
        public IDictionary<string, YoyoChannel> ChannelsImp { get; set; } = new Dictionary<string, YoyoChannel>();

        [JsonProperty]
        public uint MaxChannels { get; set; }

        [JsonProperty]
        public string SourceName { get; set; } = string.Empty;

        [JsonProperty]
        public string MultiSourceName { get; set; } = string.Empty;

        [JsonProperty]
        public string MultiSourceEnumName { get; set; } = string.Empty;
    }
}
