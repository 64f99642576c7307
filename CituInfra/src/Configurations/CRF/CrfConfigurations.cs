/*
 * Keeps the CRF traffic settings shared by all buses together with one BusCrfConfigurations per
 * BusType, and turns them into an XvtCrfTrafficGeneratorStart command. Both constructors add an
 * entry for every BusType value, so the indexer finds any declared bus. The copy constructor and
 * Clone build an instance whose per-bus entries come from HelperMethods.CreateCopy rather than the
 * source's dictionary.
 */
using CituInfra.Enums;
using OEMToolsCore;
using XvtCommandsDotNetWrapper.WifiCommands;

namespace CituInfra.Configurations.CRF;


public class CrfConfigurations :ICloneable
{
    private readonly IDictionary<BusType, BusCrfConfigurations> _busAndConfiguration;
    public uint Duration { get; set; }
    public uint BitStreamDoutRate { get; set; }
    public uint NumberOfPackets { get; set; }
    public DataPattern DataPattern { get; set; } = DataPattern.Zeros;
    /// <summary>
    /// Throws KeyNotFoundException for a BusType value that is not declared in the enum, since only
    /// declared values are added.
    /// </summary>
    public BusCrfConfigurations this[BusType busType] => _busAndConfiguration[busType];

    public CrfConfigurations(CrfConfigurations crfConfigurations)
    {
        Duration = crfConfigurations.Duration;
        BitStreamDoutRate = crfConfigurations.BitStreamDoutRate;
        NumberOfPackets = crfConfigurations.NumberOfPackets;
        DataPattern = crfConfigurations.DataPattern;

        // The dictionary copy is only a starting point, because the loop below replaces every
        // value. It throws KeyNotFoundException if the source lacks a declared BusType.
        _busAndConfiguration = new Dictionary<BusType, BusCrfConfigurations>(crfConfigurations._busAndConfiguration);
        foreach (var type in Enum.GetValues<BusType>())
        {
            _busAndConfiguration[type] = OEMToolsCore.HelperMethods.CreateCopy(crfConfigurations._busAndConfiguration[type]);
        }
    }

    public CrfConfigurations()
    {
        _busAndConfiguration = new Dictionary<BusType, BusCrfConfigurations>();
        foreach (var type in Enum.GetValues<BusType>())
        {
            _busAndConfiguration[type] = new BusCrfConfigurations();
        }
    }

    /// <summary>
    /// CNVIO values go to the Dphy fields, PayloadErrors is read only for CNVIO, and each BusConfig
    /// is narrowed to a byte.
    /// </summary>
    public XvtCrfTrafficGeneratorStart CreateXvtCrfTrafficGeneratorStart()
    {
        return new XvtCrfTrafficGeneratorStart()
        {
            BriNumberOfInjectedCorrectableErrors = this[BusType.BRI].CorrectableErrors,
            BriNumberOfInjectedNonCorrectableErrors = this[BusType.BRI].NonCorrectableErrors,
            BriTestConfig = (byte)this[BusType.BRI].BusConfig,
            RgiNumberOfInjectedCorrectableErrors = this[BusType.RGI].CorrectableErrors,
            RgiNumberOfInjectedNonCorrectableErrors = this[BusType.RGI].NonCorrectableErrors,
            RgiTestConfig = (byte)this[BusType.RGI].BusConfig,
            DphyNumberOfInjectedCorrectableHeaderErrors = this[BusType.CNVIO].CorrectableErrors,
            DphyNumberOfInjectedNonCorrectableHeaderErrors = this[BusType.CNVIO].NonCorrectableErrors,
            DphyNumberOfInjectedPayloadErrors = this[BusType.CNVIO].PayloadErrors,
            DphyTestConfig = (byte)this[BusType.CNVIO].BusConfig,
            BsDoutRate = BitStreamDoutRate,
            DataPattern = (uint)DataPattern,
            NumberOfPackets = NumberOfPackets
        };
    }

    public object Clone()
    {
        return new CrfConfigurations(this);
    }
}
