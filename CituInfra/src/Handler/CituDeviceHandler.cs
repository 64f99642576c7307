/*
 * Wraps the device's WiFi and BT commands for CRF traffic generation, CNVIO margining and step
 * margining, picking the command variant for each hardware type. One shared instance comes from
 * Instance. InitDefaultCnvioConfigurations reads the chip's current CRF and MAC margining settings
 * into DefaultCnvioConfigs, and GetDefaultCnvioMaginingConfigurations returns them for callers to
 * fall back on. SetCnvioMarginingConfigurations takes any mix of CRF and MAC configurations and
 * routes each one to the setter for its type. MAC reads and writes are skipped on the Ra and Favg2
 * chips, which have no MAC margining.
 */
using CituInfra.Configurations.CnvioMargining;
using CituInfra.Configurations.CRF;
using CituInfra.Enums;
using CituInfra.Statistics.CRF;
using OEMToolsCore.Device.Handlers;
using OEMToolsCore.Enums;
using OEMToolsCore.Logger;
using XvtCommandsDotNetWrapper.WifiCommands;
using XvtCommandsDotNetWrapper.WifiCommands.Enums;

namespace CituInfra.Handler;

public class CituDeviceHandler : DeviceHandler, ICituDeviceHandler
{
    /// <summary>
    /// default cnvi margining config
    /// </summary>
    public (CnvioMarginingCrfConfigurations, CnvioMarginingMacConfigurations) DefaultCnvioConfigs;

    /// <summary>
    /// Created by the first Instance call. Later calls return this same object and ignore the
    /// logger they pass.
    /// </summary>
    private static CituDeviceHandler _instance;

    public static CituDeviceHandler Instance(ILogger logger) => _instance ??= new CituDeviceHandler(logger);

    /// <summary>
    /// Private, so objects come only through Instance.
    /// </summary>
    private CituDeviceHandler(ILogger logger) : base(logger)
    {
    }

    /// <summary>
    /// Get available bus io types.
    /// </summary>
    /// <returns>Bus types availabl</returns>
    public IEnumerable<BusType> GetAvailableBusTypes()
    {
        var chipType = GetHwType();
        // RGI starts the list and BRI is added only when BT reports a connection. The chip switch
        // may then add CNVIO or STEP. For example, WeBz_HR_U24 with BT connected goes RGI, BRI,
        // STEP and ends as just STEP.
        var availableBusTypes = new List<BusType>() { BusType.RGI };
        if (mBtCommands.IsConnected())
        {
            availableBusTypes.Add(BusType.BRI);
        }
        switch (chipType)
        {
            case HwType.We_Ge_650:
            case HwType.We_Be_650:
            case HwType.We_Gf_750:
            case HwType.We_Be_7260r2:
            case HwType.We_Be_722:
            case HwType.We_Gf_756:
            case HwType.WeBz_BE_Ra:
            case HwType.WeBz_GE_Ra:
            case HwType.WeBz_BE_Favg2:
                availableBusTypes.Add(BusType.CNVIO);
                break;
            case HwType.WeBz_BE_U24:
            case HwType.WeBz_GE_U24:
                availableBusTypes.Add(BusType.STEP);
                break;
            case HwType.WeBz_HR_U24:
            case HwType.WeBz_HI_U24:
                availableBusTypes.Add(BusType.STEP);
                availableBusTypes.Remove(BusType.RGI);
                availableBusTypes.Remove(BusType.BRI);
                break;
            // Any other chip keeps only RGI and, if BT is connected, BRI.
            default:
                break;
        }
        mLogger.Log(LogLevel.Debug, "Available buses: " + string.Join(", ", availableBusTypes));
        return availableBusTypes;
    }

    /// <summary>
    /// Get CRF traffic generator data.
    /// </summary>
    /// <param name="waitTimeBetweenGetDataMs">Time to wait between each statistics fetch (in milliseconds)</param>
    /// <param name="timeout">Timeout for gathering statistics</param>
    /// <returns>CRF statistics</returns>
    public CRFStatistics GetCrfGeneratorData(uint waitTimeBetweenGetDataMs = 500, TimeSpan timeout = default)
    {
        var totalCrfStatistics = new CRFStatistics();

        // The loop body fetches once and breaks, so a single set of generator data is returned. If
        // cancellation has already fired at the first check, the empty CRFStatistics created above
        // is returned instead.
        using var cancellationTokenSource = new CancellationTokenSource();

        // A default (zero) timeout never arms cancellation, so the one fetch always happens.
        if (timeout != default) cancellationTokenSource.CancelAfter(timeout);

        while (!cancellationTokenSource.IsCancellationRequested)
        {
            totalCrfStatistics = new CRFStatistics(mWifiCommands.GetCrfTrafficGeneratorGetData());
            break;
        }

        return totalCrfStatistics;
    }

    public XvtCmdRspMarginStepStatsApiV1 GetStepStatistics()
    {
        return mWifiCommands.GetStepMarginStatistics();
    }

    /// <summary>
    /// Start CRF traffic generator.
    /// </summary>
    /// <param name="trafficGeneratorConfiguration">CRF configuration</param>
    public void StartCrfGenerator(CrfConfigurations trafficGeneratorConfiguration)
    {
        // The configuration builds the start command itself, and this method only forwards it.
        var xvtCrfTrafficGeneratorStart = trafficGeneratorConfiguration.CreateXvtCrfTrafficGeneratorStart();
        mWifiCommands.SetCrfTrafficGeneratorStartData(xvtCrfTrafficGeneratorStart);
    }

    /// <summary>
    /// Stop CRF traffic generator.
    /// </summary>
    public void StopCrfGenerator()
    {
        mWifiCommands.StopCrfTrafficGenerator();
    }

    public void InitDefaultCnvioConfigurations()
    {
        var chipType = GetHwType();
        // These U24 chips use step margining, so no CNVIO defaults are read and both cached items
        // keep whatever they held before (null if never set).
        if (chipType is HwType.WeBz_BE_U24 or HwType.WeBz_GE_U24 or HwType.WeBz_HR_U24 or HwType.WeBz_HI_U24)
        {
            return;
        }
        // On a chip outside both CRF margining lists this throws ArgumentOutOfRangeException, so
        // Item1 stays unchanged and Item2 is never read.
        DefaultCnvioConfigs.Item1 = GetDataToCnvioMarginigConfiguration<CnvioMarginingCrfConfigurations>();
        DefaultCnvioConfigs.Item2 = GetDataToCnvioMarginigConfiguration<CnvioMarginingMacConfigurations>();
    }

    /// <summary>
    /// Get step margining dummy configuration.
    /// </summary>
    public void GetStepMarginingConfig()
    {
        // Sends a newly constructed request with default fields and discards the response.
        mWifiCommands.StepMarginTestConfig(new XvtCmdMarginTestConfigRequestV1());
    }

    /// <summary>
    /// Get cnvio configurations.
    /// </summary>
    /// <typeparam name="T">Margining configuration type(CRF/MAC)</typeparam>
    /// <returns>Margining configurations</returns>
    public T GetDataToCnvioMarginigConfiguration<T>() where T : CnvioMarginingConfigBase
    {
        CnvioMarginingConfigBase cnvioMarginingConfigurations;
        //Check which type of configuration we need
        if (typeof(T) == typeof(CnvioMarginingCrfConfigurations))
        {
            cnvioMarginingConfigurations = GetCnvioMarginingConfigurations();
            mLogger?.Log(LogLevel.Information, $"Received {cnvioMarginingConfigurations} ");
        }
        else
        {
            cnvioMarginingConfigurations = GetCnvioMarginingMacConfigurations();
            mLogger?.Log(LogLevel.Information, $"Received {cnvioMarginingConfigurations} ");
        }
        
        return (T)cnvioMarginingConfigurations;
    }


    public XvtCmdMarginTestConfigResponseV1 SetMarginStepConfiguration(XvtCmdMarginTestConfigRequestV1 marginTestConfigRequest)
    {
        return mWifiCommands.StepMarginTestConfig(marginTestConfigRequest);
    }

    public XvtCmdMarginTestConfigResponseV1 GetMarginStepConfiguration(XvtMarginTestDirectionV1 direction)
    {
        // Timing is fixed at one period per request, and only the direction changes between calls.
        var request = new  XvtCmdMarginTestConfigRequestV1();
        request.Direction = direction;
        request.TimingConfig.PeriodsCount = 1;
        request.TimingConfig.PeriodDuration = 100; //in msec
        request.TimingConfig.PeriodsDelay = 1; //in msec
        return mWifiCommands.StepMarginTestConfig(request);
    }

    private CnvioMarginingCrfConfigurations GetCnvioMarginingConfigurations()
    {
        var chipType = GetHwType();
        CnvioMarginingCrfConfigurations cnvioMarginingCrfConfigurations;
        // The V1 DPHY command serves the older listed chips and WeBeFamilyHr, and the Ra and Favg2
        // chips use GetDphyMargining. Every other chip, including all U24 types, throws.
        switch (chipType)
        {
            //Use DPHY_MARGING_V1
            case HwType.We_Ge_650:
            case HwType.We_Be_650:
            case HwType.We_Gf_750:
            case HwType.We_Be_7260r2:
            case HwType.We_Be_722:
            case HwType.We_Gf_756:
            case HwType.WeBeFamilyHr:
                cnvioMarginingCrfConfigurations = new CnvioMarginingCrfConfigurations(mWifiCommands.GetDphyMarginingV1());
                break;
            case HwType.WeBz_BE_Ra:
            case HwType.WeBz_GE_Ra:
            case HwType.WeBz_BE_Favg2:
                cnvioMarginingCrfConfigurations = new CnvioMarginingCrfConfigurations(mWifiCommands.GetDphyMargining());
                break;
            default:
                throw new ArgumentOutOfRangeException($"HW type {chipType} is unsupported");
        }
        return cnvioMarginingCrfConfigurations;
    }

    private CnvioMarginingMacConfigurations GetCnvioMarginingMacConfigurations()
    {
        var chipType = GetHwType();
        // Default-constructed, so the Ra and Favg2 chips receive this object rather than null.
        var cnvioMarginingConfigurations = new CnvioMarginingMacConfigurations();

        // Only these three U24 types are rejected here. Any chip outside the Ra/Favg2 list below
        // reads MAC margining from the chip.
        if (chipType is HwType.WeBz_HR_U24 or HwType.WeBz_BE_U24 or HwType.WeBz_HI_U24)
        {
            throw new ArgumentOutOfRangeException($"HW type {chipType} is unsupported");
        }
        switch (GetHwType())
        {
            case HwType.WeBz_BE_Ra:
            case HwType.WeBz_GE_Ra:
            case HwType.WeBz_BE_Favg2:
                //no support for MAC marging
                break;
            default:
                cnvioMarginingConfigurations = new CnvioMarginingMacConfigurations(mWifiCommands.GetDphyMarginingMac());
                break;
        }

        return cnvioMarginingConfigurations;
    }

    /// <summary>
    /// Items are applied in array order and dispatched by runtime type. Anything that is neither
    /// type, null included, is skipped.
    /// </summary>
    public void SetCnvioMarginingConfigurations(params CnvioMarginingConfigBase[] cnvioMarginingConfigs)
    {
        foreach (var conf in cnvioMarginingConfigs)
        {
            if (conf is CnvioMarginingCrfConfigurations crfConf)
            {
                // This resolves to the private CRF overload, not back to this params method,
                // because the argument's static type is CnvioMarginingCrfConfigurations.
                SetCnvioMarginingConfigurations(crfConf);
                continue;
            }
            if (conf is CnvioMarginingMacConfigurations macConf)
            {
                SetCnvioMarginingMacConfigurations(macConf);
            }
        }
    }

    private void SetCnvioMarginingConfigurations(CnvioMarginingCrfConfigurations cnvioMarginingConfigurations)
    {
        var chipType = GetHwType();
        mLogger?.Log(LogLevel.Information, $"Setting margining configuration {cnvioMarginingConfigurations} ");
        // Chips in the V1 list get the V1 command, and every other chip gets the SetDphyMargining
        // command.
        switch (chipType)
        {
            case HwType.We_Ge_650:
            case HwType.We_Be_650:
            case HwType.We_Gf_750:
            case HwType.We_Be_7260r2:
            case HwType.We_Be_722:
            case HwType.We_Gf_756:
            case HwType.WeBeFamilyHr:
                mWifiCommands.SetDphyMarginingV1(cnvioMarginingConfigurations.CreateXvtDphyMarginingV1());
                break;
            default:
                mWifiCommands.SetDphyMargining(cnvioMarginingConfigurations.CreateXvtDphyMargining());
                break;
        }
    }

    private void SetCnvioMarginingMacConfigurations(CnvioMarginingMacConfigurations cnvioMarginingMacConfigurations)
    {
        mLogger?.Log(LogLevel.Information, $"Setting MAC margining configuration {cnvioMarginingMacConfigurations}");
        // The Ra and Favg2 chips are only logged, matching the getter that leaves their MAC
        // defaults default-constructed.
        switch (GetHwType())
        {
            case HwType.WeBz_BE_Ra:
            case HwType.WeBz_GE_Ra:
            case HwType.WeBz_BE_Favg2:
                //no support for MAC marging
                break;
            default:
                mWifiCommands.SetDphyMarginingMac(cnvioMarginingMacConfigurations.CreateCnvioMarginingConfig());
                break;
        }
    }

    /// <summary>
    /// Return Cnvi margining configuration
    /// </summary>
    public (CnvioMarginingCrfConfigurations, CnvioMarginingMacConfigurations) GetDefaultCnvioMaginingConfigurations()
    {
        // The tuple is returned by value, but its items are class instances, so changing a
        // returned item also changes the cached defaults.
        return DefaultCnvioConfigs;
    }

    public void EnableBTPowerOn()
    {
        //For LINUX only
        //BT configuration, off\on support per chip
        if (!OperatingSystem.IsLinux()) return;
        mBtCommands.EnableBTPowerOn();
    }

    void ICituDeviceHandler.DisableActivePark()
    {
        // The explicit interface member maps onto the base class's DisableActivePark.
        base.DisableActivePark();
    }
}
