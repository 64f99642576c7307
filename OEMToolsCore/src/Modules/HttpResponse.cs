using Newtonsoft.Json;

namespace OEMToolsCore.Modules;

/// <summary>
///     Http Response.
/// </summary>
public struct HttpResponse
{
    /// <summary>
    ///     Type
    /// </summary>
    [JsonProperty("type")]
    public string Type { get; set; }

    /// <summary>
    ///     Data
    /// </summary>
    [JsonProperty("data")]
    public Dictionary<string, object> Data { get; set; }

    /// <summary>
    /// </summary>
    public HttpResponse()
    {
        // Data always starts with the "info", "error" and "errorLevel" keys, so the serialized
        // response carries them even when nothing sets them.
        Type = string.Empty;
        Data = new Dictionary<string, object>
            { ["info"] = "", ["error"] = "", ["errorLevel"] = 0 };
    }
}
