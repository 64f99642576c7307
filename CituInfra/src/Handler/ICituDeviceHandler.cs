/*
 * Device operations for CRF generator control, margin step tests and CNVio margining
 * configuration, layered on IDeviceHandler.
 */
using CituInfra.Configurations.CnvioMargining;
using CituInfra.Configurations.CRF;
using CituInfra.Enums;
using CituInfra.Statistics.CRF;
using OEMToolsCore.Device.Handlers;
using XvtCommandsDotNetWrapper.WifiCommands;
using XvtCommandsDotNetWrapper.WifiCommands.Enums;

namespace CituInfra.Handler;

public interface ICituDeviceHandler : IDeviceHandler
{
    /// <summary>
    /// Equals the literal 500 default of GetCrfGeneratorData, but changing one does not change the
    /// other.
    /// </summary>
    protected const uint WAIT_TIME_FOR_CRF_GENERATOR_MS = 500;
    void DisableActivePark();
    void StopCrfGenerator();
    IEnumerable<BusType> GetAvailableBusTypes();
    CRFStatistics GetCrfGeneratorData(uint waitTimeBetweenGetDataMs = 500, TimeSpan timeout = default);
    XvtCmdRspMarginStepStatsApiV1 GetStepStatistics();
    XvtCmdMarginTestConfigResponseV1 SetMarginStepConfiguration(XvtCmdMarginTestConfigRequestV1 marginStepConfiguration);
    XvtCmdMarginTestConfigResponseV1 GetMarginStepConfiguration(XvtMarginTestDirectionV1 xvtMarginTestDirectionV1);
    void StartCrfGenerator(CrfConfigurations crfConfigurations);
    /// <summary>
    /// The constraint limits T to a CnvioMarginingConfigBase subclass, such as the CRF or MAC
    /// configuration.
    /// </summary>
    T GetDataToCnvioMarginigConfiguration<T>() where T : CnvioMarginingConfigBase;
    /// <summary>
    /// The params array accepts any mix of CRF and MAC configurations in one call.
    /// </summary>
    void SetCnvioMarginingConfigurations(params CnvioMarginingConfigBase[] configurations);
    public (CnvioMarginingCrfConfigurations cnvioMarginingCrfConfigurations, CnvioMarginingMacConfigurations cnvioMarginingMacConfigurations) GetDefaultCnvioMaginingConfigurations();
    void EnableBTPowerOn();
}
