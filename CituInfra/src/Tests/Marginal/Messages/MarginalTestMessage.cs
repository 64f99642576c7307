/*
 * Converts marginal test parameters into JSON-ready result entries under "Marginal Test Results",
 * the same type string the STEP message uses. The list constructor chains to the parameterless
 * one, which creates Data. It then copies each parameter's name, result, per-direction values and
 * low, default and high indices into a ParameterResultSubMessages entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using OEMToolsCore.Messages;

namespace CituInfra.Tests.Marginal.Messages;

public class MarginalTestMessage : MessageBase<IList<ParameterResultSubMessages>>
{
    private const string MESSAGE_TYPE = "Marginal Test Results";
    
    /// <summary>
    /// This constructor is used only from deserialization, use the other one to instantiate.
    /// </summary>
    public MarginalTestMessage() : base(MESSAGE_TYPE)
    {
        Data = new List<ParameterResultSubMessages>();
    }
    
    public MarginalTestMessage(IEnumerable<MarginalParams> marginalParamsList) : this()
    {
        foreach (MarginalParams marginalParams in marginalParamsList)
        {
            // Names differ between source and target: MinVal becomes LowEndIndex, DefaultVal
            // becomes DefaultIndex and MaxVal becomes HighEndIndex.
            var parameterResultSubMessages = new ParameterResultSubMessages
            {
                ParameterName = marginalParams.Name,
                Result = marginalParams.Result,
                PerCrfToMac = marginalParams.CrfToMacPer,
                PerMacToCrf = marginalParams.MacToCrfPer,
                DefaultIndex = marginalParams.DefaultVal,
                HighEndIndex = marginalParams.MaxVal,
                LowEndIndex = marginalParams.MinVal
            };
            Data?.Add(parameterResultSubMessages);
        }
    }
    
    public override string ToString()
    {
        return $"Marginal Test Result: {Data}";
    }
}
