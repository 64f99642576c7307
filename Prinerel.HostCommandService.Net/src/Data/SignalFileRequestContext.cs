/*
 * JSON request naming a signal file and the directory that holds it.
 */
using Newtonsoft.Json;

namespace Prinerel.HostCommandService.Net.Data
{
  internal class SignalFileRequestContext
  {
    [JsonProperty("fileName")]
    public string FileName { get; set; } = string.Empty;

    [JsonProperty("fileDirectoryName")]
    public string FileDirectoryName { get; set; } = string.Empty;

  }
}
