using CituInfra.Configurations.CnvioMargining;
using CituInfra.Configurations.CRF;

namespace CituInfra.Flows;

/// <summary>
/// A reference type, so the margining defaults the flow fills in reach the caller's configuration.
/// </summary>
public class FlowConfigurations()
{
    //configuration section
    private const uint TIME_TO_WAIT_FOR_CRF_STATISTICS_SECONDS = 2;
    /// <summary>
    /// Default wait for CRF statistics is 2 seconds.
    /// </summary>
    public TimeSpan WaitTimeForCrfStatistics { get; set; } = TimeSpan.FromSeconds(TIME_TO_WAIT_FOR_CRF_STATISTICS_SECONDS);
    public CrfConfigurations CrfConfigurations { get; set; } = new CrfConfigurations();
    public CnvioMarginingCrfConfigurations CnvioMarginingCrfConfigurations { get; set; } = new CnvioMarginingCrfConfigurations();
    public CnvioMarginingMacConfigurations CnvioMarginingMacConfigurations { get; set; } = new CnvioMarginingMacConfigurations();
    /// <summary>
    /// By default both CRF and MAC margining are applied.
    /// </summary>
    public SetCnvioConfig SetCnvioConfig { get; set; } = SetCnvioConfig.Both;
    public string StepMarginConfigFile { get; set; } = string.Empty;
}
