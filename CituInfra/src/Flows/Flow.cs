using CituInfra.Enums;
using CituInfra.Handler;
using CituInfra.Modules;
using CituInfra.Configurations.CRF;
using CituInfra.Configurations.CnvioMargining;
using OEMToolsCore.Logger;
using CituInfra.Statistics.CRF;

namespace CituInfra.Flows;

public class Flow : IFlow<CRFStatistics, FlowConfigurations>
{
    private readonly ILogger _logger;
    private readonly ICituDeviceHandler _deviceHandler;

    public Flow(ICituDeviceHandler deviceHandler, ILogger logger)
    {
        _logger = logger;
        _deviceHandler = deviceHandler;
    }

    /// <summary>
    /// With DataPattern.All, each valid pattern runs a full start, read and stop cycle and the
    /// results are summed; this overwrites DataPattern on the passed-in configuration.
    /// </summary>
    public CRFStatistics Execute(FlowConfigurations flowConfigurations)
    {
        var totalStatistics = new CRFStatistics();

        // Iterate over all data patterns if 'All' is selected
        // if single data pattern given, just run it.
        if (flowConfigurations.CrfConfigurations.DataPattern == DataPattern.All)
        {
            foreach (var dataPattern in DataPattenEnumMethod.GetAllDataPatterns())
            {
                flowConfigurations.CrfConfigurations.DataPattern = dataPattern;
                Start(flowConfigurations);
                var iterationStatistics = GetStatistics(flowConfigurations.WaitTimeForCrfStatistics);
                Stop(flowConfigurations);
                // Relies on the "+" operator of the statistics base, so per-pattern results
                // accumulate rather than replace.
                totalStatistics += iterationStatistics;
            }
        } 
        else
        {
            Start(flowConfigurations);
            totalStatistics = GetStatistics(flowConfigurations.WaitTimeForCrfStatistics);            
            Stop(flowConfigurations);
        }

        return totalStatistics;
    }
    
    public void Start(FlowConfigurations flowConfigurations)
    {
        // Margining is applied before the generator starts so the traffic runs under the requested
        // settings.
        SetCnvioConfigs(flowConfigurations);
        _deviceHandler.StartCrfGenerator(flowConfigurations.CrfConfigurations);
    }

    //Get Statistics from CRF machine
    public CRFStatistics GetStatistics(TimeSpan timeout)
    {
        return _deviceHandler.GetCrfGeneratorData(timeout : timeout);
    }

    //Get Cnvio default marging configurations
    public (CnvioMarginingCrfConfigurations, CnvioMarginingMacConfigurations) GetDefaultMarginingConfigs()
    {
        return _deviceHandler.GetDefaultCnvioMaginingConfigurations();
    }

    /// <summary>
    /// Stop the flow depending on the configurations.
    /// </summary>
    /// <param name="flowConfig"></param>
    public void Stop(FlowConfigurations flowConfig)
    {
        _deviceHandler.StopCrfGenerator();
        // Applying the configuration again after stopping writes the same margining values back,
        // using defaults if the sections were empty.
        SetCnvioConfigs(flowConfig);
    }

    //Reset CNVI\VTWIFI driver
    public void ResetDriver()
    {
        _deviceHandler.ResetDriver();
    }

    //Setting margining configuration
    private void SetCnvioConfigs(FlowConfigurations flowConfig)
    {
        _logger.Log(OEMToolsCore.Enums.LogLevel.Information, $"Setting {flowConfig.SetCnvioConfig} configuration");
        switch (flowConfig.SetCnvioConfig)
        {
            case SetCnvioConfig.Both:
                {
                    // Empty sections are filled from the handler's cached defaults, so
                    // InitDefaultCnvioConfigurations must have run first or the defaults are
                    // unset. A chip without margining has null defaults: its sections become null
                    // and are filled (with null) again on every call, which the handler skips.
                    if (flowConfig.CnvioMarginingCrfConfigurations?.IsEmpty() != false)
                    {
                        flowConfig.CnvioMarginingCrfConfigurations = _deviceHandler.GetDefaultCnvioMaginingConfigurations().Item1;
                    }
                    if (flowConfig.CnvioMarginingMacConfigurations?.IsEmpty() != false)
                    {
                        flowConfig.CnvioMarginingMacConfigurations = _deviceHandler.GetDefaultCnvioMaginingConfigurations().Item2;
                    }
                    _deviceHandler.SetCnvioMarginingConfigurations(
                        [flowConfig.CnvioMarginingCrfConfigurations, flowConfig.CnvioMarginingMacConfigurations]);
                    break;
                }
            case SetCnvioConfig.Crf:
                {
                    if (flowConfig.CnvioMarginingCrfConfigurations.IsEmpty())
                    {
                        flowConfig.CnvioMarginingCrfConfigurations = _deviceHandler.GetDefaultCnvioMaginingConfigurations().Item1;
                    }
                    _deviceHandler.SetCnvioMarginingConfigurations([flowConfig.CnvioMarginingCrfConfigurations]);
                    break;
                }
            case SetCnvioConfig.Mac:
                {
                    if (flowConfig.CnvioMarginingMacConfigurations.IsEmpty())
                    {
                        flowConfig.CnvioMarginingMacConfigurations = _deviceHandler.GetDefaultCnvioMaginingConfigurations().Item2;
                    }
                    _deviceHandler.SetCnvioMarginingConfigurations([flowConfig.CnvioMarginingMacConfigurations]);
                    break;
                }
            default:
                {
                    // Any other SetCnvioConfig value leaves margining on the device untouched.
                    return;
                }
        }
    }
}
