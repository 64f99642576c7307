/*
 * Carries marginal STEP results as a list of name and result string pairs under the message type
 * "Marginal Test Results". The list constructor chains to the parameterless one, so Data exists
 * before the items are copied in, in input order. MarginalStepParams defines the JSON shape of
 * each pair.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using OEMToolsCore.Messages;

namespace CituInfra.Tests.Marginal.Messages;

public class MarginalStepTestMessage : MessageBase<IList<MarginalStepParams>>
{
    private const string MESSAGE_TYPE = "Marginal Test Results";
    
    /// <summary>
    /// This constructor is used only from deserialization, use the other one to instantiate.
    /// </summary>
    public MarginalStepTestMessage() : base(MESSAGE_TYPE)
    {
        Data = new List<MarginalStepParams>();
    }
    
    public MarginalStepTestMessage(IEnumerable<MarginalStepParams> marginalParamsList) : this()
    {
        foreach (MarginalStepParams marginalParams in marginalParamsList)
        {
            Data?.Add(marginalParams);
        }
    }
    
    public override string ToString()
    {
        return $"Marginal Test Result: {Data}";
    }
}

public class MarginalStepParams
{
    [JsonProperty("parameterName")]
    public string ParameterName { get; set; } = string.Empty;

    [JsonProperty("result")]
    public string Result { get; set; } = string.Empty;
}
