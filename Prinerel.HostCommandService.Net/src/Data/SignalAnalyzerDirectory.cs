/*
 * JSON-mapped node of a signal file tree, holding a name, nested subdirectories and files; both
 * lists start empty rather than null.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Prinerel.HostCommandService.Net.Data
{
  internal class SignalAnalyzerDirectory
  {
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("directories")]
    public IEnumerable<SignalAnalyzerDirectory> Directories { get; set; } = Enumerable.Empty<SignalAnalyzerDirectory>();

    [JsonProperty("files")]
    public IEnumerable<SignalAnalyzerFile> Files { get; set; } = Enumerable.Empty<SignalAnalyzerFile>();

  }
}
