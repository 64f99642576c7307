/*
 * Plain data shapes that move between the command parts: raw command bytes, a 64-bit response
 * value, value fields with a total size, and a command named by command and group id. The
 * JSON-attributed shapes are read and written by Newtonsoft.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerel.HostCommandService.Net.Data
{
  public class CommandData
  {
    public byte[] Data { get; set; } = null;
  }

  public class RespData
  {
    public UInt64 Data { get; set; } = 0;
  }

  public class CommandValues
  {
    [JsonProperty]
    public IEnumerable<CommandValuesField> fields { get; set; } = null;
    [JsonProperty]
    public UInt32 size { get; set; } = 0;
  }

  public class CommandValuesField
  {
    /// <summary>
    /// Value and size stay raw JValue, so a field's number or string form is kept until a consumer
    /// converts it.
    /// </summary>
    [JsonProperty]
    public JValue value { get; set; } = null;
    [JsonProperty]
    public JValue size { get; set; } = null;
  }

  public class ExecutableCommand
  {
    [JsonProperty]
    public String commandId { get; set; } = "";
    [JsonProperty]
    public String groupId { get; set; } = "";

    [JsonProperty]
    public String cmd { get; set; } = null;
  }
}
