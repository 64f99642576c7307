/*
 * JSON-mapped leaf of the signal file tree, carrying only the file name.
 */
using Newtonsoft.Json;

namespace Prinerel.HostCommandService.Net.Data
{
  internal class SignalAnalyzerFile
  {
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

  }
}
