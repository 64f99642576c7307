/*
 * Describes the plugins to load: a list of entries, each pairing a plugin path with the names of
 * the types to take from it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.Plugin
{
    public sealed class WtfPluginConfiguration
    {
        [JsonProperty("plugins_entries")] public IList<WtfPluginEntry> PluginEntries { get; set; } = null!;
    }

    public sealed class WtfPluginEntry
    {
        [JsonProperty("plugin_path")] public string PluginPath { get; set; } = null!;

        [JsonProperty("plugin_types")] public IList<string> PluginTypes { get; set; } = null!;
    }
}
