/*
 * Defines the JSON entry for one marginal parameter result: its name and result text, values for
 * each direction, and low, default and high indices. The wire names are fixed by JsonProperty.
 */
using Newtonsoft.Json;

namespace CituInfra.Tests.Marginal.Messages;

public class ParameterResultSubMessages
{
    [JsonProperty("parameterName")]
    public string ParameterName { get; set; } = string.Empty;

    [JsonProperty("result")]
    public string Result { get; set; } = string.Empty;

    [JsonProperty("perCrfToMac")]
    public double PerCrfToMac { get; set; }

    [JsonProperty("perMacToCrf")]
    public double PerMacToCrf { get; set; }

    [JsonProperty("lowEndIndex")]
    public int LowEndIndex { get; set; }

    [JsonProperty("defaultIndex")]
    public int DefaultIndex { get; set; }

    [JsonProperty("highEndIndex")]
    public int HighEndIndex { get; set; }
}
