/*
 * Reports marginal test progress as text.
 */
using System;
using OEMToolsCore.Messages;

namespace CituInfra.Tests.Marginal.Messages;

public class MarginalTestPercentageMessage : MessageBase<string>
{
    private const string MESSAGE_TYPE = "Marginal Test Progress";
    
    public MarginalTestPercentageMessage(double completionPercentage) : base(MESSAGE_TYPE)
    {
        // Only the upper bound is clamped, so 137.5 becomes "100" but negatives pass through;
        // ToString uses the current culture.
        completionPercentage = Math.Min(completionPercentage, 100);
        Data = completionPercentage.ToString();
    }

    public override string ToString()
    {
        return "Marginal Test Progress: " + Data;
    }
}
